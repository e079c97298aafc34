/*
 * Povrat holds a return document header and its StavkaPovrata items, saved through the SQLite
 * connection obtained from ISql. A new header gets a local DokumentId computed from the rows
 * already stored. InsertOrUpdate and Delete act on the header through DokumentBase first and then
 * cascade to each item. GetPovratListByProfilIDAndSkladiste rebuilds the tree for the current
 * profile: headers, then their items, then each item's serial/lot rows, waiting synchronously on
 * every query.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models.Dto;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Povrati
{
    [Preserve(AllMembers = true)]
    public class Povrat : DokumentBase
    {
        /// <summary>
        /// Starts at 0; the BrojStavki setter stores Stavke.Count here, not the value it is given.
        /// </summary>
        private int _brojStavki = 0;

        [Ignore]
        public string Datum { get { return DateCreated.ToString("dd.MM.yyyy"); } }

        /// <summary>
        /// KOU gets Primary30 and every other type gets Primary60.
        /// </summary>
        [Ignore]
        public Color TipColor { get => this.Tip == TipDokumenta.KOU ? ColorZALVERO.Primary30 : ColorZALVERO.Primary60; }

        [Ignore]
        public string TipName { get => Enum.GetName(typeof(TipDokumenta), this.Tip); }

        [Ignore]
        public List<StavkaPovrata> Stavke { get; set; } = new List<StavkaPovrata>();

        /// <summary>
        /// Whatever value is assigned, the setter stores Stavke.Count and raises the change notice,
        /// so Stavke must already hold the final list when BrojStavki is set.
        /// </summary>
        [Ignore]
        public int BrojStavki { get => _brojStavki; set { _brojStavki = Stavke.Count; OnPropertyChanged("BrojStavki"); } }

        public Povrat() { }

        public Povrat(PartnerDto _par, TipDokumenta _tip, string _skl, int broj)
        {
            // GetDokumentID counts downward from the stored rows, e.g. stored ids -1 and -2 give
            // -3, and an empty table gives -1.
            DokumentId = GetDokumentID();
            RedniBroj = broj;
            ProfilId = App.CurrentProfil.Id;
            PartnerID = _par.PartnerID;
            PartnerNaziv = _par.Naziv;
            Tip = _tip;
            Skladiste = _skl;
        }

        public override string InsertOrUpdate()
        {
            try
            {
                // The header is saved first, and a header result containing "Error:" returns
                // before any item is written.
                var baseResult = base.InsertOrUpdate();
                if (baseResult.Contains("Error:")) { return baseResult; }

                if (Stavke != null && Stavke.Any())
                {
                    // Items are saved in order, and the loop returns at the first result
                    // containing "Error:" or "EXC:", so later items are not saved; a null item
                    // result counts as success.
                    foreach (var stavka in Stavke)
                    {
                        var stavkaResult = stavka.InsertOrUpdate();
                        if (stavkaResult != null && (stavkaResult.Contains("Error:") || stavkaResult.Contains("EXC:"))) { return stavkaResult; }
                    }
                }
                return "1";
            }
            catch (Exception ex)
            {
                // Failures come back as a returned string tagged with the method name and "EXC:",
                // not as a thrown exception.
                return "InsertOrUpdate<Povrat>: EXC: " + ex.Message;
            }
        }

        public override string Delete()
        {
            try
            {
                var result = base.Delete();
                if (result.Contains("Error:")) { return result; }

                if (Stavke != null && Stavke.Any())
                {
                    // Item delete results are not checked, so "1" is returned once the header
                    // delete reports no "Error:".
                    Stavke.ForEach(x => { x.Delete(); });
                }
                return "1";
            }
            catch (Exception ex)
            {
                return "Delete<Povrat>: EXC: " + ex.Message;
            }
        }

        private int GetDokumentID()
        {
            // Result blocks the calling thread until every Povrat row has been read.
            var conn = DependencyService.Get<ISql>().GetConnectionAsync();
            string sql = @"SELECT * FROM Povrat";
            var povratAsync = conn.QueryAsync<Povrat>(sql);

            var povrati = povratAsync.Result;
            if (povrati != null && povrati.Any())
            {
                // Only the lowest DokumentId matters, so the rows are sorted ascending and the
                // first one's id minus one becomes the new id.
                return povrati.OrderBy(x => x.DokumentId)
                          .FirstOrDefault()
                          .DokumentId - 1;
            }
            return -1;
        }

        public void UpdateView() 
        {
            BrojStavki = Stavke != null ? Stavke.Count : -1;
        }

        public static List<Povrat> GetPovratListByProfilIDAndSkladiste() 
        {
            try
            {
                var conn = DependencyService.Get<ISql>().GetConnectionAsync();
                // Rows are filtered only by the current profile's Id, which is inlined into the
                // SQL text; no warehouse condition is applied.
                string sql = @"SELECT * FROM Povrat " +
                              $"WHERE {nameof(Povrat.ProfilId)} = {App.CurrentProfil.Id}";
                    
                var povratListAsync = conn.QueryAsync<Povrat>(sql);

                var povratList = povratListAsync.Result;

                foreach (Povrat povrat in povratList)
                {
                    var stavkeSql = @"SELECT * FROM StavkaPovrata " +
                                     $"WHERE {nameof(Povrat.DokumentId)} == {povrat.DokumentId}";
                    var stavkeAsync = conn.QueryAsync<StavkaPovrata>(stavkeSql);
                    var stavke = stavkeAsync.Result;
                    if (stavke != null && stavke.Any())
                    {
                        foreach (var stavka in stavke)
                        {
                            // The serial/lot table is shared by document types, so rows are
                            // matched on document, item and the return types KOU or STO.
                            string slSql = @"SELECT * FROM SerijskiLotStavke " +
                                         $"WHERE {nameof(Povrat.DokumentId)} = {stavka.DokumentId} " +
                                         $"AND {nameof(StavkaPovrata.StavkaId)} = {stavka.StavkaId} " +
                                         $"AND {nameof(SerijskiLotStavke.TipDok)} IN ({(int)TipDokumenta.KOU}, {(int)TipDokumenta.STO})";
                            var serLotListAsync = conn.QueryAsync<SerijskiLotStavke>(slSql);
                            var serLotList = serLotListAsync.Result;
                            stavka.SerijskiLotLista = serLotList;
                        }
                        // Stavke and UpdateView are set only when the header has items, so a
                        // return without rows keeps its empty initial list and a BrojStavki of 0.
                        povrat.Stavke = stavke;
                        povrat.UpdateView();
                    }
                }

                return povratList;
            }
            catch
            {
                return null;
            }
        }
    }
}
