/*
 * PripremaPrimke is a stored header with a list of StavkaPripremePrimke items. Each item owns
 * serial/lot rows and DodatnaSifra rows, keyed by PrpId, StavkaId and the PRP document type.
 * GetPRPListByProfilIDAndSkladiste loads that tree for the current profile and one warehouse code.
 * InsertOrUpdate and Delete cascade from the header to its items and on to their child rows, while
 * UskladiZaglavljeIStavke and UskladiPrpId re-key items and children to a header's PrpId. The
 * three Json classes copy chosen fields into payloads with lower-case names for Newtonsoft.Json.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models.Shared;
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.PripremePrimki
{
    [Preserve(AllMembers = true)]
    public class PripremaPrimke : BaseModel
    {
        /// <summary>
        /// Id is the local autoincrement row key, while PrpId is the separate number that items,
        /// serial/lot rows and extra codes refer to.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }
        public int PrpId { get; set; }
        public int ProfilId { get; set; }
        public int Broj { get; set; }
        public string Datum { get; set; }
        public int PartnerSifra { get; set; }
        public string PartnerNaziv { get; set; }
        public string SkladisteSifra { get; set; }
        public string Status { get; set; }
        public string Napomena { get; set; }
        public string RacunDobavljaca { get; set; }
        public string DostavnicaDobavljaca { get; set; }
        public string NarudzbaDobavljaca { get; set; }
        public string NapomenaZaglavlje { get; set; }
        public bool ObavezanUnosSerijskih { get; set; }

        /// <summary>
        /// Each IsVisible flag is true when the matching text has at least one non-whitespace
        /// character.
        /// </summary>
        [Ignore]
        public bool IsVisibleRacunDobavljaca { get => !string.IsNullOrWhiteSpace(RacunDobavljaca); }

        [Ignore]
        public bool IsVisibleDostavnicaDobavljaca { get => !string.IsNullOrWhiteSpace(DostavnicaDobavljaca); }

        [Ignore]
        public bool IsVisibleNarudzbaDobavljaca { get => !string.IsNullOrWhiteSpace(NarudzbaDobavljaca); }

        [Ignore]
        public bool IsVisibleNapomenaZaglavlje { get => !string.IsNullOrWhiteSpace(NapomenaZaglavlje); }

        private int _brojStavki = 0;
        /// <summary>
        /// The setter ignores the given value and stores Stavke.Count, so Stavke must be assigned
        /// before BrojStavki, as the loader does.
        /// </summary>
        [Ignore]
        public int BrojStavki { get => _brojStavki; set { _brojStavki = Stavke.Count; OnPropertyChanged("BrojStavki"); } }

        [Ignore]
        public List<StavkaPripremePrimke> Stavke { get; set; } = new List<StavkaPripremePrimke>();

        public static List<PripremaPrimke> GetPRPListByProfilIDAndSkladiste(string skladiste)
        {
            try
            {
                var conn = DependencyService.Get<ISql>().GetConnectionAsync();
                // The profile Id is inlined into the SQL, while the warehouse code is passed as a
                // parameter. A null code is sent as an empty string and so matches only rows whose
                // SkladisteSifra is empty.
                string sql = @"SELECT * FROM PripremaPrimke " +
                              $"WHERE {nameof(PripremaPrimke.ProfilId)} = {App.CurrentProfil.Id} " +
                              "AND SkladisteSifra = ?";

                var prpListAsync = conn.QueryAsync<PripremaPrimke>(sql, skladiste ?? string.Empty);

                var prpList = prpListAsync.Result;

                foreach (PripremaPrimke prp in prpList)
                {
                    // Items are joined to the header on PrpId, not on the autoincrement Id.
                    var stavkeSql = @"SELECT * FROM StavkaPripremePrimke " +
                                     $"WHERE {nameof(PripremaPrimke.PrpId)} = {prp.PrpId}";
                    var stavkeAsync = conn.QueryAsync<StavkaPripremePrimke>(stavkeSql);
                    var stavke = stavkeAsync.Result;
                    if (stavke != null && stavke.Any())
                    {
                        foreach (var stavka in stavke)
                        {
                            // Serial/lot rows and extra codes share their tables with other
                            // document types, so each lookup is restricted to TipDok PRP as well
                            // as to the item's PrpId and StavkaId.
                            string slSql = @"SELECT * FROM SerijskiLotStavke " +
                                         $"WHERE {nameof(SerijskiLotStavke.DokumentId)} = {stavka.PrpId} " +
                                         $"AND {nameof(SerijskiLotStavke.StavkaId)} = {stavka.StavkaId} " +
                                         $"AND {nameof(SerijskiLotStavke.TipDok)} = {(int)TipDokumenta.PRP}";
                            var serLotListAsync = conn.QueryAsync<SerijskiLotStavke>(slSql);
                            var serLotList = serLotListAsync.Result;
                            stavka.SerijskiLotLista = serLotList;

                            string dsSql = @"SELECT * FROM DodatnaSifra " +
                                         $"WHERE {nameof(DodatnaSifra.DokumentId)} = {stavka.PrpId} " +
                                         $"AND {nameof(DodatnaSifra.StavkaId)} = {stavka.StavkaId} " +
                                         $"AND {nameof(DodatnaSifra.TipDok)} = {(int)TipDokumenta.PRP}";
                            var dodSifreListAsync = conn.QueryAsync<DodatnaSifra>(dsSql);
                            var dodSifreList = dodSifreListAsync.Result;
                            stavka.DodatneSifre = dodSifreList;
                        }
                        prp.Stavke = stavke;
                        // Stavke is assigned first because the BrojStavki setter reads
                        // Stavke.Count, so the other order would store the previous list's count.
                        prp.BrojStavki = stavke.Count;
                    }
                }

                return prpList;
            }
            catch
            {
                // Any exception yields null instead of a partial list.
                return null;
            }
        }

        public override string InsertOrUpdate()
        {
            try
            {
                var baseResult = base.InsertOrUpdate();
                if (baseResult.Contains("Error:")) { return baseResult; }

                if (Stavke != null && Stavke.Any())
                {
                    var conn = DependencyService.Get<ISql>().GetConnectionAsync();
                    string stavkeResult = null;
                    // Every item is saved even after a failure, and only the first result other
                    // than "1" is kept and returned.
                    Stavke.ForEach(x => { var r = x.InsertOrUpdate(); if (r != "1" && stavkeResult == null) { stavkeResult = r; } });
                    if (stavkeResult != null) { return stavkeResult; }
                }
                return "1";
            }
            catch (Exception ex)
            {
                return "InsertOrUpdate<PripremaPrimke>: EXC: " + ex.Message;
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
                    var conn = DependencyService.Get<ISql>().GetConnectionAsync();
                    // Item delete results are ignored, so the header result alone decides the
                    // outcome.
                    Stavke.ForEach(x => { x.Delete(); });
                }
                return "1";
            }
            catch (Exception ex)
            {
                return "Delete<PripremaPrimke>: EXC: " + ex.Message;
            }
        }

        internal void UskladiZaglavljeIStavke(PripremaPrimke prp)
        {
            // Stavke becomes the same list object as prp.Stavke, so re-keying those items below
            // also changes the list now held here, and this header keeps its own PrpId.
            Stavke = prp.Stavke;
            Status = prp.Status;
            ObavezanUnosSerijskih = prp.ObavezanUnosSerijskih;
            if (prp.Stavke != null && prp.Stavke.Any())
            {
                // Each item and its child rows take this header's PrpId and the PRP type, e.g.
                // items loaded under PrpId 7 and copied onto a header with PrpId 12 are re-keyed
                // to 12.
                prp.Stavke.ForEach(s => { s.UskladiPrpId(PrpId, TipDokumenta.PRP); });
            }
        }
    }

    [Preserve(AllMembers = true)]
    public class StavkaPripremePrimke : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }
        public int PrpId { get; set; }
        public int StavkaId { get; set; }
        public int RedniBroj { get; set; }
        public int RobaId { get; set; }
        public string Sifra { get; set; }
        public string KatBroj { get; set; }
        public string Barkod { get; set; }
        public string Naziv { get; set; }
        public string JM { get; set; }
        public decimal KolicinaVezDok { get; set; }
        /// <summary>
        /// The change notice is raised only when the quantity actually changes.
        /// </summary>
        public decimal Kolicina { get => _kol; set { if (_kol != value) { _kol = value; OnPropertyChanged("Kolicina"); } } }
        private decimal _kol = 0m;
        public VodenjeRobe SerijskiLot { get; set; }

        [Ignore]
        public List<SerijskiLotStavke> SerijskiLotLista { get; set; }

        /// <summary>
        /// Sum of the serial/lot quantities, or 0 when the list is null.
        /// </summary>
        [Ignore]
        public decimal SerijskiLotKolicine { get => SerijskiLotLista?.Sum(x => x.Kolicina) ?? 0m; }

        /// <summary>
        /// Once a non-empty text has been set, the getter returns it instead of recomputing, so
        /// later list changes show only after UpdateView.
        /// </summary>
        [Ignore]
        public string SerijskiLotButtonText { get => string.IsNullOrEmpty(_btnText) ? GetSerijskiLotButtonText() : _btnText; set { _btnText = value; OnPropertyChanged("SerijskiLotButtonText"); } }
        private string _btnText;

        string GetSerijskiLotButtonText()
        {
            // Any tracking other than Lot, including NeKoristiSe, is labelled Serijski. The suffix
            // shows the row count and the quantity sum, e.g. a Lot item with rows of 2 and 3 reads
            // "Lot (2/5)".
            var result = SerijskiLot == VodenjeRobe.Lot ? "Lot" : "Serijski";
            string qtySign = " ({0}/{1})";

            return result + string.Format(qtySign, SerijskiLotLista?.Count() ?? 0, SerijskiLotKolicine);
        }

        [Ignore]
        public Color SerijskiLotColor { get => _serijskiLotColor == Color.Default ? GetSerijskiLotColor() : _serijskiLotColor; set { _serijskiLotColor = GetSerijskiLotColor(); OnPropertyChanged("SerijskiLotColor"); } }
        private Color _serijskiLotColor;

        Color GetSerijskiLotColor()
        {
            switch (SerijskiLot)
            {
                case VodenjeRobe.NeKoristiSe: return ColorZALVERO.Primary;
                default:
                    // A tracked item shows Alert until its serial/lot sum equals Kolicina. For
                    // example, Kolicina 3 with rows 1 and 2 gives Success, while a single row of 1
                    // gives Alert; a null list sums to 0.
                    if (SerijskiLotKolicine != this.Kolicina)
                    {
                        return ColorZALVERO.Alert;
                    }
                    else
                    {
                        return ColorZALVERO.Success;
                    }
            }
        }

        [Ignore]
        public Color HighlightColor { get => _highlightColor; set { if (_highlightColor != value) { _highlightColor = value; OnPropertyChanged("HighlightColor"); } } }
        private Color _highlightColor;

        public void UpdateView()
        {
            // Call this after changing Kolicina or SerijskiLotLista, because both display
            // properties return their cached values once set.
            SerijskiLotColor = GetSerijskiLotColor();
            SerijskiLotButtonText = GetSerijskiLotButtonText();
        }

        [Ignore]
        public List<DodatnaSifra> DodatneSifre { get; set; }

        [Ignore]
        public bool DodatneSifreAny { get => DodatneSifre != null && DodatneSifre.Any(); }

        /// <summary>
        /// A StavkaId of zero or below marks an item that has not yet been given a stored id.
        /// </summary>
        [Ignore]
        public bool IsNew { get => StavkaId <= 0; }

        public StavkaPripremePrimke() { }

        public StavkaPripremePrimke(Roba roba, int prpId, int stavkaId, int redniBroj, string ident = null)
        {
            this.PrpId = prpId;
            this.StavkaId = stavkaId;
            this.RedniBroj = redniBroj;
            this.RobaId = roba.RobaID;
            this.Naziv = roba.Naziv;
            this.Sifra = roba.Sifra;
            this.Barkod = roba.Barkod;
            this.KatBroj = roba.KatBroj;
            this.JM = roba.JM;
            this.SerijskiLot = roba.SerijskiLot;
            this.SerijskiLotLista = new List<SerijskiLotStavke>();

            // An ident that matches none of Barkod, KatBroj or Sifra, ignoring case, is kept as an
            // extra code, and the item takes roba.Kolicina. A matching or null ident leaves
            // DodatneSifre null and sets Kolicina to 1.
            if (ident != null && (
                !ident.Equals(roba.Barkod, StringComparison.OrdinalIgnoreCase)
                && !ident.Equals(roba.KatBroj, StringComparison.OrdinalIgnoreCase)
                && !ident.Equals(roba.Sifra, StringComparison.OrdinalIgnoreCase)
                ))
            {
                DodatneSifre = new List<DodatnaSifra>() { new DodatnaSifra() { DokumentId = prpId, StavkaId = stavkaId, Sifra = ident, Kolicina = roba.Kolicina, TipDok = TipDokumenta.PRP } };
                this.Kolicina = roba.Kolicina;
            }
            else
            {
                this.Kolicina = 1;
            }
            this.KolicinaVezDok = 0m;

        }

        public override string InsertOrUpdate()
        {
            try
            {
                // The item row is saved first, and a result containing "Error:" returns before any
                // child rows are written.
                var baseResult = base.InsertOrUpdate();
                if (baseResult.Contains("Error:")) { return baseResult; }

                string greska = null;
                if (SerijskiLotLista != null && SerijskiLotLista.Any())
                {
                    // All serial/lot rows and then all extra codes are saved, and the first result
                    // other than "1" is returned, or "1" when none failed.
                    SerijskiLotLista.ForEach(x => { var r = x.InsertOrUpdate(); if (r != "1" && greska == null) { greska = r; } });
                }
                if (DodatneSifre != null && DodatneSifre.Any())
                {
                    DodatneSifre.ForEach(y => { var r = y.InsertOrUpdate(); if (r != "1" && greska == null) { greska = r; } });
                }
                return greska ?? "1";
            }
            catch (Exception ex)
            {
                return "InsertOrUpdate<StavkaPripremePrimke>: EXC: " + ex.Message;
            }
        }

        public override string Delete()
        {
            try
            {
                var conn = DependencyService.Get<ISql>().GetConnectionAsync();
                // Rows are removed by the PrpId and StavkaId pair, not by the autoincrement Id, so
                // every row with that pair is deleted.
                string sql2 = string.Format("Delete from {0} WHERE {1} = {2} AND {3} = {4}", nameof(StavkaPripremePrimke), nameof(StavkaPripremePrimke.PrpId), this.PrpId, nameof(StavkaPripremePrimke.StavkaId), this.StavkaId);
                // The delete is started without waiting, the child rows are deleted while it runs,
                // and Result is read only at the end.
                var deleteResultAsync = conn.ExecuteAsync(sql2);

                if (SerijskiLotLista != null && SerijskiLotLista.Any())
                {
                    SerijskiLotLista.ForEach(x => { x.Delete(); });
                }
                if (DodatneSifre != null && DodatneSifre.Any())
                {
                    DodatneSifre.ForEach(y => { y.Delete(); });
                }

                // The affected-row count is returned as text and is 0 when no row matched the
                // pair.
                var deleteResult = deleteResultAsync.Result;
                return deleteResult.ToString(); //= 1 uspjesno obrisano
            }
            catch (Exception ex)
            {
                // Unlike the exception texts of the save methods, this failure text contains
                // "Error:".
                return "Delete<StavkaPripremePrimke>:Error:EXC: " + ex.Message;
            }
        }

        internal void UskladiPrpId(int prpId, TipDokumenta tip)
        {
            // Child rows take the new PrpId together with this item's own StavkaId and the given
            // type.
            this.PrpId = prpId;
            if (SerijskiLotLista != null && SerijskiLotLista.Any())
            {
                SerijskiLotLista.ForEach(x => { x.UskladiDokumentIdStavkaId(prpId, this.StavkaId, tip); });
            }
            if (DodatneSifre != null && DodatneSifre.Any())
            {
                DodatneSifre.ForEach(x => { x.UskladiDokumentIdStavkaId(prpId, this.StavkaId, tip); });
            }
        }
    }

    /// <summary>
    /// Carries a single PrpId, written to JSON as "prpid".
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PripremaPrimkeIdJson
    {
        [JsonProperty(PropertyName = "prpid")]
        public int PrpId { get; set; }

        public PripremaPrimkeIdJson(int id)
        {
            this.PrpId = id;
        }

        public static List<PripremaPrimkeIdJson> GetIdListFromPrpList(List<PripremaPrimke> inputList)
        {
            var resultList = new List<PripremaPrimkeIdJson>();
            if (inputList != null && inputList.Any())
            {
                // Headers whose PrpId is zero or negative are skipped, so PrpIds 12, 0 and -1 give
                // a single entry of 12, and null input gives an empty list.
                foreach (var prp in inputList.Where(p => p.PrpId > 0))
                {
                    resultList.Add(new PripremaPrimkeIdJson(prp.PrpId));
                }
            }

            return resultList;
        }
    }

    [Preserve(AllMembers = true)]
    public class PripremaPrimkeStavkeJson
    {
        [JsonProperty(PropertyName = "prpid")]
        public int PrpId { get; set; }

        [JsonProperty(PropertyName = "napomena")]
        public string Napomena { get; set; }

        [JsonProperty(PropertyName = "stavke")]
        public List<StavkaPripremePrimkeJson> Stavke { get; set; }

        /// <summary>
        /// Only PrpId, Napomena and the items are copied, and each item is converted through
        /// StavkaPripremePrimkeJson.
        /// </summary>
        public PripremaPrimkeStavkeJson(PripremaPrimke prp)
        {
            this.PrpId = prp.PrpId;
            this.Napomena = prp.Napomena;
            this.Stavke = new List<StavkaPripremePrimkeJson>(); //Da ne ispucava exc ako je null

            if (prp.Stavke != null && prp.Stavke.Any())
            {
                foreach (StavkaPripremePrimke stavka in prp.Stavke)
                {
                    this.Stavke.Add(new StavkaPripremePrimkeJson(stavka));
                }
            }
        }
    }

    [Preserve(AllMembers = true)]
    public class StavkaPripremePrimkeJson
    {
        [JsonProperty(PropertyName = "stavkaid")]
        public int StavkaId { get; set; }

        [JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }

        [JsonProperty(PropertyName = "kolicinavezdok")]
        public decimal KolicinaVezDok { get; set; }

        [JsonProperty(PropertyName = "kolicina")]
        public decimal Kolicina { get; set; }

        [JsonProperty(PropertyName = "serijskilotlista")]
        public List<SerijskiLotStavkeJson> SerijskiLotLista { get; set; }

        public StavkaPripremePrimkeJson(StavkaPripremePrimke stavka)
        {
            // A null item leaves every field at its default.
            if (stavka != null)
            {
                this.StavkaId = stavka.StavkaId;
                this.Kolicina = stavka.Kolicina;
                this.KolicinaVezDok = stavka.KolicinaVezDok;
                this.RobaId = stavka.RobaId;
                // SerijskiLotLista stays null when the item has no rows, and otherwise only Broj
                // and Kolicina of each row are copied.
                if (stavka.SerijskiLotLista != null && stavka.SerijskiLotLista.Any())
                {
                   
                        this.SerijskiLotLista = stavka.SerijskiLotLista
                        .Select(x => new SerijskiLotStavkeJson()
                        {
                            Broj = x.Broj,
                            Kolicina = x.Kolicina,
                        })
                        .ToList();
                }
            }
        }
    }
}
