/*
 * Base for document lines, holding article data, quantity, note and the serial or lot entries
 * collected for the line. Computed properties sum those entries and build a button caption and a
 * colour by comparing that sum with the line quantity. Setters raise notifications so bound views
 * refresh. The two internal methods push the line's document id or new line id down to every
 * attached entry, so the entries stay keyed to their line.
 */
using System;
using System.Linq;
using ZALVERO.Shared.Constants;
using PropertyChanged;
using System.Collections.Generic;
using Color = Xamarin.Forms.Color;
using SQLite;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Shared
{
    [Preserve(AllMembers = true)]
    public abstract class StavkaBase : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public int DokumentId { get; set; }

        public int StavkaId { get; set; }
        private int _redniBroj;
        public int RedniBroj
        {
            get { return _redniBroj; }
            set
            {
                _redniBroj = value;
                OnPropertyChanged(nameof(RedniBroj));
            }
        }
        public int RobaId { get; set; }
        public string Sifra { get; set; }
        public string KatBroj { get; set; }
        public string Barkod { get; set; }
        
        public string Naziv { get; set; }
        private decimal _kol;
        public decimal Kolicina
        {
            get { return _kol; }
            set
            {
                // Notifies only on a real change, and also notifies SerijskiLotColor because the
                // colour depends on the quantity.
                if (_kol != value)
                {
                    _kol = value;
                    OnPropertyChanged(nameof(Kolicina));
                    OnPropertyChanged(nameof(Models.Shared.StavkaBase.SerijskiLotColor));
                }
            }
        }
        private string _napomena;
        public string Napomena
        {
            get { return _napomena; }
            set
            {
                _napomena = value;
                OnPropertyChanged(nameof(Napomena));
                // IsNapomenaVisible is derived from the note, so its notification has to be raised
                // here.
                OnPropertyChanged(nameof(IsNapomenaVisible));
            }
        }

        [Ignore]
        public bool IsNapomenaVisible { get { return !string.IsNullOrWhiteSpace(Napomena); } }

        /// <summary>
        /// Lot, serial or not used; this choice decides the caption word and whether the colour
        /// compares quantities at all.
        /// </summary>
        public VodenjeRobe SerijskiLot { get; set; }

        /// <summary>
        /// Not stored in this row, because the entries live in their own keyed table.
        /// </summary>
        [Ignore]
        public List<SerijskiLotStavke> SerijskiLotLista { get; set; }

        [Ignore]
        public decimal SerijskiLotKolicine
        {
            get
            {
                // A null list counts as zero, so a line without entries reads 0.
                if (SerijskiLotLista is null) return 0;
                return SerijskiLotLista.Sum(x => x.Kolicina);
            }
        }

        /// <summary>
        /// Changing the list raises no notification by itself, so call this after adding or
        /// removing entries to refresh the caption and the colour.
        /// </summary>
        public void UpdateView()
        {
            OnPropertyChanged(nameof(SerijskiLotColor));
            OnPropertyChanged(nameof(SerijskiLotButtonText));
            
        }

        [Ignore]
        public string SerijskiLotButtonText
        {
            get { return GetSerijskiLotButtonText(); }
        }

        private string GetSerijskiLotButtonText()
        {
            string primary = SerijskiLot == VodenjeRobe.Lot
                ? "Lot"
                : "Serijski";

            string secondary = " ({0}/{1})";

            // Anything other than Lot reads "Serijski", including NeKoristiSe. Two entries of 3
            // and 1.5 on a Lot line give "Lot (2/4.5)", with the decimal format taken from the
            // current culture.
            return primary + string.Format(secondary, SerijskiLotLista?.Count() ?? 0, SerijskiLotKolicine);
        }

        [Ignore]
        public Color SerijskiLotColor
        {
            get { return GetSerijskiLotColor(); }
        }

        /// <summary>
        /// Lines that don't use tracking are always Primary. Otherwise the colour stays Alert until
        /// the entry sum equals Kolicina exactly, so quantity 5 with entries 3 and 1.5 is Alert and
        /// becomes Success once the entries add up to 5.
        /// </summary>
        private Color GetSerijskiLotColor()
        {
            if (SerijskiLot == VodenjeRobe.NeKoristiSe)
            {
                return ColorZALVERO.Primary;
            }
            else if (SerijskiLotKolicine != Kolicina)
            {
                return ColorZALVERO.Alert;
            }
            else
            {
                return ColorZALVERO.Success;
            }
        }

        /// <summary>
        /// Entries receive the new document id and type along with the line's current StavkaId. A
        /// null or empty list is skipped.
        /// </summary>
        internal void UskladiSvojstvaSDokumentom(int dokumentId, TipDokumenta tip)
        {
            DokumentId = dokumentId;
            if (SerijskiLotLista != null && SerijskiLotLista.Any())
            {
                SerijskiLotLista.ForEach(x => x.UskladiDokumentIdStavkaId(dokumentId, StavkaId, tip)); 
            }
        }

        /// <summary>
        /// The line id becomes the negated position, so 3 becomes -3, and the entries follow it
        /// while their document id is left untouched.
        /// </summary>
        internal void RenumeracijaStavke(int broj)
        {
            RedniBroj = broj;
            StavkaId = broj * -1;
            if (SerijskiLotLista != null && SerijskiLotLista.Any())
            {
                SerijskiLotLista.ForEach(x => x.UskladiStavkaId(StavkaId));
            }
            
        }
    }
}
