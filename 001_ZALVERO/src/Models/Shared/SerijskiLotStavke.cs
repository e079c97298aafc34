/*
 * Records one serial or lot number with its quantity and expiry for a document line, keyed to that
 * line by document id, line id and type. The constructors either copy another entry or take the
 * ids from whichever kind of line is passed. The Uskladi methods rewrite those ids when the owning
 * line is renumbered or its document gets an id. The Rok setter keeps only well-formed dates, and
 * RedniBroj is for display only.
 */
using System;
using SQLite;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using Xamarin.Forms.Internals;
using System.Globalization;

namespace ZALVERO.Models.Shared
{
    [Preserve(AllMembers = true)]
    public class SerijskiLotStavke : BaseModel
    {

        public SerijskiLotStavke() { }

        /// <summary>
        /// Copies every stored field except Id, so inserting the copy creates a new row, and
        /// RedniBroj is left at zero.
        /// </summary>
        public SerijskiLotStavke(SerijskiLotStavke serijskiLotObj)
        {
            DokumentId = serijskiLotObj.DokumentId;
            StavkaId = serijskiLotObj.StavkaId;
            TipDok = serijskiLotObj.TipDok;
            Broj = serijskiLotObj.Broj;
            Kolicina = serijskiLotObj.Kolicina;
            Rok = serijskiLotObj.Rok;
        }

        /// <summary>
        /// Concrete line types are tested first, and SLA and PRP lines fix the type themselves
        /// without using tipDok. Only other StavkaBase lines take the tipDok that is passed in. Any
        /// other object leaves the ids at zero and TipDok at its default.
        /// </summary>
        public SerijskiLotStavke(object stavka, TipDokumenta tipDok)
        {
            if (stavka is NaloziZaSlaganje.StavkaNalogaZaSlaganje stavkaZaSlaganje)
            {
                DokumentId = stavkaZaSlaganje.NalogId;
                StavkaId = stavkaZaSlaganje.StavkaId;
                TipDok = TipDokumenta.SLA;
            }
            else if (stavka is PripremePrimki.StavkaPripremePrimke stavkaPrp)
            {
                DokumentId = stavkaPrp.PrpId;
                StavkaId = stavkaPrp.StavkaId;
                TipDok = TipDokumenta.PRP;
            }
            else if (stavka is StavkaBase stavkaBase)
            {
                DokumentId = stavkaBase.DokumentId;
                StavkaId = stavkaBase.StavkaId;
                TipDok = tipDok;
            }
        }

        [PrimaryKey, AutoIncrement]
        public long? Id { get; set; }
        public int DokumentId { get; set; }
        public TipDokumenta TipDok { get; set; }
        public int StavkaId { get; set; }
        public string Broj { get; set; }

        private string _rok;
        public string Rok
        {
            get
            {
                return _rok;
            }
            set
            {
                // Only a two-digit day, two-digit month and four-digit year separated by dots are
                // kept. Single-digit parts, other separators, null or empty input all store "-".
                if (DateTime.TryParseExact(value, "dd'.'MM'.'yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime x))
                {
                    _rok = value;
                }
                else
                {
                    _rok = "-";
                }
            }
        }

        public decimal Kolicina { get; set; }

        private int _redniBroj;
        /// <summary>
        /// Ignore keeps the number out of the table, and the setter notifies so the list view
        /// renumbers.
        /// </summary>
        [Ignore]
        public int RedniBroj
        {
            get
            {
                return _redniBroj;
            }
            set
            {
                _redniBroj = value;
                OnPropertyChanged(nameof(RedniBroj));
            }
        }

        internal void UskladiDokumentIdStavkaId(int dokId, int stavkaid, TipDokumenta _tip)
        {
            DokumentId = dokId;
            StavkaId = stavkaid;
            TipDok = _tip;
        }

        /// <summary>
        /// Used during renumbering, when only the line id changes and the document id and type stay
        /// as they are.
        /// </summary>
        internal void UskladiStavkaId(int stavkaid)
        {
            StavkaId = stavkaid;
        }
    }
}
