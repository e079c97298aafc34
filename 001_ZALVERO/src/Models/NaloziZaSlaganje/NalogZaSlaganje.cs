/*
 * Models a picking order as an SQLite row, holds its lines in memory, and turns the order into
 * JSON request shapes. The loader reads the current profile's orders for one warehouse. For each
 * order it reads the lines, and for each line its SerijskiLotStavke entries and DodatnaSifra rows.
 * Saving and deleting cascade from the order row to its lines, which cascade further to their own
 * children. Each step reports through a string in which "Error:" marks a failure and "1" marks
 * success. UskladiStavkeIStatus copies lines and status from another order and re-stamps their
 * keys with this order's NalogId.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using SQLite;
using ZALVERO.Interfaces;
using System.Linq;
using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using ZALVERO.Models.NaloziZaSlaganje;
using ZALVERO.Models.Shared;

namespace ZALVERO.Models.NaloziZaSlaganje
{
    /// <summary>
    /// Id is only the local autoincrement key. NalogId is the key that the loader and the line, lot
    /// and extra-code rows use to link records.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NalogZaSlaganje : BaseModel
    {
        #region [---------Properties---------]
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public int NalogId { get; set; }
        public int ProfilId { get; set; }
        public int Broj { get; set; }
        public string Datum { get; set; }
        public int PartnerSifra { get; set; }
        public string PartnerNaziv { get; set; }
        public string SkladisteSifra { get; set; }
        public string Status { get; set; }
        public string NacinOtpreme { get; set; }
        public string BrojNarudzbe { get; set; }
        public string Opis { get; set; }
        public string Opis1 { get; set; }
        public string Opis2 { get; set; }
        public string Ime { get; set; }
        public string Prezime { get; set; }
        public string Adresa1 { get; set; }
        public string Adresa2 { get; set; }
        public string Grad { get; set; }
        public string PostanskiBroj { get; set; }
        public string Telefon { get; set; }
        public byte KrajnjaProdaja { get; set; }

        public string Napomena { get; set; }

        /// <summary>
        /// Not stored in the order's table. It starts as an empty list and is filled by the loader
        /// from StavkaNalogaZaSlaganje rows, so an order without lines keeps the empty list.
        /// </summary>
        [Ignore]
        public List<StavkaNalogaZaSlaganje> Stavke { get; set; } = new List<StavkaNalogaZaSlaganje>();

        [Ignore]
        public string GetPartnerOsoba
        {
            get
            {
                // Because of the joined space, two empty name parts still pass the whitespace test
                // and skip this branch. The person is added only when a name part has text and
                // KrajnjaProdaja is above zero.
                if (!string.IsNullOrWhiteSpace(this.Ime + " " + this.Prezime) && KrajnjaProdaja > 0)
                {
                    return $"{this.PartnerNaziv} / {this.Ime} {this.Prezime}";
                }
                return $"{this.PartnerNaziv ?? ""}";
            }
        }

        [Ignore]
        public string GetOsoba
        {
            get
            {
                // Shows "-" when Ime and Prezime are both empty or whitespace.
                return !string.IsNullOrWhiteSpace(this.Ime + " " + this.Prezime) ? $"{this.Ime} {this.Prezime}" : "-";
            }
        }

        [Ignore]
        public string GetGradAndPostBroj
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.PostanskiBroj + " " + this.Grad) ? $"{this.PostanskiBroj} {this.Grad}" : "-";
            }
        }

        /// <summary>
        /// Holds a color set through the setter. While this field equals Color.Default, the getter
        /// computes the color from the lines on every read.
        /// </summary>
        Color _statusColor;
        [Ignore]
        public Color StatusColor
        {
            get
            {
                if (_statusColor != Color.Default)
                    return _statusColor;
                else
                {
                    var color = GetStatusColor();
                    return color;
                }
            }
            set
            {
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        /// <summary>
        /// Stores the color computed from the current lines and raises PropertyChanged, so a bound
        /// view refreshes after quantities change.
        /// </summary>
        public void UpdateStatusColor()
        {
            StatusColor = GetStatusColor();
        }

        /// <summary>
        /// Service lines (Usluga) are left out of every count. If every remaining line has nothing
        /// left to pick, the result is Success; if none has anything picked, it is Alert; otherwise
        /// it is Warning. For example, three goods lines with two complete and one half done match
        /// neither full count and give Warning. An order with no goods lines gives 0 == 0 and so
        /// Success.
        /// </summary>
        private Color GetStatusColor()
        {
            var ukupnoStavki = this.Stavke.Count(s => s.Vrsta != ZALVERO.Shared.Constants.TipVrstaRobe.Usluga);
            if (this.Stavke.Count(s => s.TrazenaKolicina - s.SlozenaKolicina == 0 && s.Vrsta != ZALVERO.Shared.Constants.TipVrstaRobe.Usluga) == ukupnoStavki)
            {
                return ColorZALVERO.Success;
            }
            else if (this.Stavke.Count(s => s.SlozenaKolicina == 0 && s.Vrsta != ZALVERO.Shared.Constants.TipVrstaRobe.Usluga) == ukupnoStavki)
            {
                return ColorZALVERO.Alert;
            }
            else
                return ColorZALVERO.Warning;

        }

        #endregion
        #region [---------Metode---------]

        /// <summary>
        /// Lines are saved only when the order row's result has no "Error:" text. An exception
        /// becomes a returned message instead of being thrown.
        /// </summary>
        public override string InsertOrUpdate()
        {
            try
            {
                // The order row is saved before its lines. A line that fails to save ends the
                // save, and its result is returned.
                var msg = base.InsertOrUpdate();
                if (msg.Contains("Error:"))
                    return msg;

                if (this.Stavke != null && this.Stavke.Any())
                {
                    var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
                    foreach (var x in this.Stavke)
                    {
                        var stavkaMsg = x.InsertOrUpdate();
                        if (stavkaMsg.Contains("Error:"))
                            return stavkaMsg;
                    }
                }
                return "1";
            }
            catch (Exception e)
            {
                return $"InsertOrUpdate<NalogZaSlaganje>: EXC: {e.Message}";
            }
        }

        /// <summary>
        /// Removes the order row first and then asks each line to delete itself. Line results are
        /// not looked at, so "1" comes back whenever the base delete had no "Error:".
        /// </summary>
        public override string Delete()
        {
            try
            {
                var result = base.Delete();
                if (result.Contains("Error:"))
                    return result;
                if (this.Stavke != null && this.Stavke.Any())
                {
                    var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
                    this.Stavke.ForEach(x => x.Delete());
                }
                return "1";
            }
            catch (Exception e)
            {
                return $"Delete<NalogZaSlaganje>: EXC: {e.Message}";
            }
        }

        /// <summary>
        /// Reads the orders of App.CurrentProfil for one warehouse code and blocks on every query
        /// with .Result. A null warehouse code is matched as an empty string. Any exception makes
        /// the method return null instead of a partial list.
        /// </summary>
        public static List<NalogZaSlaganje> GetNalogZaSlaganjeListByProfilIDAndSkladiste(string skladiste)
        {
            try
            {
                var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
                string query = "SELECT * FROM NalogZaSlaganje " +
                    $"WHERE {nameof(ProfilId)} = {App.CurrentProfil.Id} " +
                    "AND SkladisteSifra = ?";
                // The warehouse code is bound through the ? placeholder, while the profile id is
                // an int written into the query text.
                var nalozi = conn.QueryAsync<NalogZaSlaganje>(query, skladiste ?? string.Empty).Result;

                foreach (var nalog in nalozi)
                {
                    string queryStavke = "SELECT * FROM StavkaNalogaZaSlaganje " +
                        $"WHERE {nameof(nalog.NalogId)} == {nalog.NalogId}";
                    var stavke = conn.QueryAsync<StavkaNalogaZaSlaganje>(queryStavke).Result;
                    if (stavke != null && stavke.Any())
                    {
                        foreach (var stavka in stavke)
                        {
                            // Child rows are matched by the line's NalogId as DokumentId, its
                            // StavkaId, and a TipDok of 0, SLA or NULL. UskladiNalogId stamps
                            // these same keys, with SLA as the type.
                            string queryLotovi =
                                    "SELECT * FROM SerijskiLotStavke " +
                                    $"WHERE {nameof(SerijskiLotStavke.DokumentId)} = {stavka.NalogId} " +
                                    $"AND {nameof(SerijskiLotStavke.StavkaId)} = {stavka.StavkaId} " +
                                    $"AND ({nameof(SerijskiLotStavke.TipDok)} IN (0, {(int)TipDokumenta.SLA}) OR {nameof(SerijskiLotStavke.TipDok)} ISNULL)";

                            var serijskiLotLista = conn.QueryAsync<ZALVERO.Models.Shared.SerijskiLotStavke>(queryLotovi).Result;
                            stavka.SerijskiLotLista = serijskiLotLista;

                            string queryDodatneSifre =
                                "SELECT * FROM DodatnaSifra " +
                                 $"WHERE {nameof(DodatnaSifra.DokumentId)} = {stavka.NalogId} " +
                                 $"AND {nameof(DodatnaSifra.StavkaId)} = {stavka.StavkaId} " +
                                 $"AND ({nameof(DodatnaSifra.TipDok)} IN (0, {(int)TipDokumenta.SLA}) OR {nameof(DodatnaSifra.TipDok)} ISNULL)";

                            var dodatneSifre = conn.QueryAsync<ZALVERO.Models.Shared.DodatnaSifra>(queryDodatneSifre).Result;
                            stavka.DodatneSifre = dodatneSifre;
                        }
                        // Lines replace the default empty list only when the query found some.
                        nalog.Stavke = stavke;
                    }

                }
                return nalozi;
            }
            catch
            {
                return null;
            }
        }

        public override string ToString()
        {
            if (this is null)
                return $"null";
            string returnString = string.Empty;
            returnString += "Id: " + this.Id.ToString() + "\n";
            returnString += "NalogId: " + this.NalogId.ToString() + "\n";
            returnString += "Broj: " + this.Broj.ToString() + "\n";
            returnString += "Datum: " + this.Datum + "\n";
            returnString += "PartnerSifra: " + this.PartnerSifra.ToString() + "\n";
            returnString += "PartnerNaziv: " + this.PartnerNaziv + "\n";
            returnString += "SkladisteSifra: " + this.SkladisteSifra + "\n";
            returnString += "Status: " + this.Status + "\n";
            returnString += "ProfilId: " + this.ProfilId.ToString() + "\n";

            if (Stavke != null)
            {
                returnString += "Stavke: [\n";
                foreach (var _item in Stavke)
                {
                    returnString += "{" + _item.ToString() + "}\n";
                }
                returnString += "]";
            }
            return returnString;
        }

        /// <summary>
        /// Takes the other order's line list itself, not a copy, along with its status. It then
        /// stamps those lines and their children with this order's NalogId. Because the list is
        /// shared, the other order's lines change too. A null list on the other order leaves Stavke
        /// null, which the save and delete paths skip.
        /// </summary>
        public void UskladiStavkeIStatus(NalogZaSlaganje nalog)
        {
            Stavke = nalog.Stavke;
            Status = nalog.Status;
            if (nalog.Stavke != null && nalog.Stavke.Any())
            {
                nalog.Stavke.ForEach(s => s.UskladiNalogId(this.NalogId));
            }
        }
        #endregion
    }

    /// <summary>
    /// Request body that carries only an order id, under the "nalogid" key.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NalogZaSlaganjeIdJson
    {
        [JsonProperty(PropertyName = "nalogid")]
        public int NalogId { get; set; }

        public NalogZaSlaganjeIdJson(int id)
        {
            this.NalogId = id;
        }
    }

    /// <summary>
    /// Request body with the order id, its note and the per-line quantities, all under lower-case
    /// keys.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class NalogZaSlaganjeStavkeJson
    {
        [JsonProperty(PropertyName = "nalogid")]
        public int NalogId { get; set; }

        [JsonProperty(PropertyName = "napomena")]
        public string Napomena { get; set; }

        [JsonProperty(PropertyName = "stavke")]
        public List<StavkaNalogaZaSlaganjeJson> Stavke { get; set; }

        public NalogZaSlaganjeStavkeJson(NalogZaSlaganje nalog)
        {
            this.NalogId = nalog.NalogId;
            // The note is trimmed before DataHelper.ConvertNewLineToWindowsFormat receives it; a
            // null note reaches the helper as null.
            this.Napomena = DataHelper.ConvertNewLineToWindowsFormat(nalog?.Napomena?.Trim());
            this.Stavke = new List<StavkaNalogaZaSlaganjeJson>();

            // Each line becomes one StavkaNalogaZaSlaganjeJson. Without lines, the list stays
            // empty, not null.
            if (nalog.Stavke != null && nalog.Stavke.Any())
            {
                foreach (var item in nalog.Stavke)
                {
                    this.Stavke.Add(new StavkaNalogaZaSlaganjeJson(item));
                }
            }
        }

        /// <summary>
        /// Returns a list holding exactly one body built from the given order.
        /// </summary>
        public static List<NalogZaSlaganjeStavkeJson> DohvatiListu(NalogZaSlaganje nalog)
        {
            var list = new List<NalogZaSlaganjeStavkeJson>
            {
                new NalogZaSlaganjeStavkeJson(nalog)
            };
            return list;
        }
    }


}
