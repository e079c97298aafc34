/*
 * Models one return line stored through StavkaBase, adding an Ident, a row shade and a way to
 * choose a local StavkaId. A line built from a Roba copies its codes and lot mode. Saving writes
 * the line and then its lot entries. Deleting removes rows by DokumentId and StavkaId while the
 * lots delete themselves.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Povrati
{
    [Preserve(AllMembers = true)]
    public class StavkaPovrata : Shared.StavkaBase
    {
        public string Ident { get; set; }

        [SQLite.Ignore]
		public Color HighlightColor
        {
			get
			{
				// Odd RedniBroj values get the grey shade and even ones get white, so list rows
				// alternate.
				if (RedniBroj % 2 != 0)
				{
					return Color.FromHex("#eaeaea");
				}
				return Color.White;
			}
		}

        public StavkaPovrata() : base() { }

        /// <summary>
        /// A null roba throws on the first member read. StavkaId and DokumentId keep their defaults
        /// here.
        /// </summary>
        public StavkaPovrata(string ident, decimal kolicina, int broj, string napomena, Roba roba)
        {
            RedniBroj = broj;
            this.Ident = ident;
            Kolicina = kolicina;
            Naziv = roba.Naziv;
            this.RobaId = roba.RobaID;
            this.Barkod = roba.Barkod;
            this.KatBroj = roba.KatBroj;
            this.Sifra = roba.Sifra;
            this.SerijskiLot = roba.SerijskiLot;
            Napomena = napomena;
        }

        /// <summary>
        /// Stops at the first lot whose result contains "Error:" and returns it; "1" means the line
        /// and every lot were saved.
        /// </summary>
        public override string InsertOrUpdate()
        {
            try
            {
                var msg = base.InsertOrUpdate();
                if (msg.Contains("Error:"))
                    return msg;

                if (this.SerijskiLotLista != null && this.SerijskiLotLista.Any())
                {
                    foreach (var lot in this.SerijskiLotLista)
                    {
                        var lotMsg = lot.InsertOrUpdate();
                        if (lotMsg.Contains("Error:"))
                            return lotMsg;
                    }
                }
                return "1";
            }
            catch (Exception e)
            {
                return $"InsertOrUpdate<StavkaPovrata>: EXC: {e.Message}";
            }
        }

        public override string Delete()
        {
            try
            {
                var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
                // Every row with this DokumentId and StavkaId pair is removed, and the result is
                // the affected row count as text.
                string queryDelete = $"Delete from {nameof(StavkaPovrata)} WHERE " +
                    $"{nameof(DokumentId)} = {DokumentId} AND {nameof(StavkaId)} = {StavkaId}";
                var taskDelete = conn.ExecuteAsync(queryDelete);

                if (this.SerijskiLotLista != null && this.SerijskiLotLista.Any())
                {
                    this.SerijskiLotLista.ForEach(x => x.Delete());
                }

                var result = taskDelete.Result;
                return result.ToString();
            }
            catch (Exception e)
            {
                return $"Delete<StavkaPovrata>:Error:EXC: {e.Message}";
            }
        }

        /// <summary>
        /// Sets StavkaId one below the smallest id already stored for this document. Ids 5 and 7
        /// give 4, ids -1 and -2 give -3, and no stored rows give -1. Nothing changes when
        /// DokumentId is 0.
        /// </summary>
        public void SetStavkaID()
        {
            if (this.DokumentId != 0)
            {
                var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
                string query = $"SELECT * FROM {nameof(StavkaPovrata)} WHERE " +
                    $"{nameof(DokumentId)} == {DokumentId}";
                var stavke = conn.QueryAsync<StavkaPovrata>(query).Result;

                if (stavke != null && stavke.Any())
                {
                    var lastStavka = stavke.OrderBy(x => x.StavkaId).FirstOrDefault();
                    var noviStavkaId = lastStavka.StavkaId;
                    StavkaId = noviStavkaId - 1;
                    return;
                }
                StavkaId = -1;
            }
        }
    }
}
