/*
 * Models one line of a picking order as an SQLite row plus in-memory SerijskiLotStavke and
 * DodatnaSifra children, and derives the colors and button text a view binds to. The requested and
 * picked quantities drive the status color. The lot total compared with the picked quantity drives
 * the lot color. Display values are cached in fields, and UpdateView recomputes all three and
 * raises PropertyChanged. Saving writes the line before its children, and deleting removes the
 * line by NalogId and StavkaId while its children delete themselves.
 */
using ZALVERO.Interfaces;
using ZALVERO.Models.Shared;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;


namespace ZALVERO.Models.NaloziZaSlaganje
{
    /// <summary>
    /// NalogId and StavkaId together identify the line for deletes and for linking child rows; Id
    /// is only the local autoincrement key.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StavkaNalogaZaSlaganje : BaseModel
    {
        #region [---------Properties---------]
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public int NalogId { get; set; }
        public int StavkaId { get; set; }
        public int RobaId { get; set; }
        public int RedniBroj { get; set; }
        public string Sifra { get; set; }
        public string KatBroj { get; set; } = string.Empty;
        public string Barkod { get; set; } = string.Empty;
        public string Naziv { get; set; } = string.Empty;
        public string Naziv1 { get; set; } = string.Empty;
        public string Naziv2 { get; set; } = string.Empty;
        public string SkladisnoMjesto { get; set; } = string.Empty;
        public decimal TrazenaKolicina { get; set; }
        decimal _slozenaKol;
        public decimal SlozenaKolicina
        {
            get { return _slozenaKol; }
            set
            {
                // Fires PropertyChanged only on an actual change. The status and lot colors are
                // not refreshed here; they wait for UpdateView.
                if (_slozenaKol != value)
                {
                    _slozenaKol = value;
                    OnPropertyChanged(nameof(SlozenaKolicina));
                }
            }
        }
        public decimal Zaliha { get; set; }

        public ZALVERO.Shared.Constants.VodenjeRobe SerijskiLot { get; set; }
        public ZALVERO.Shared.Constants.TipVrstaRobe Vrsta { get; set; }

        /// <summary>
        /// Not stored in this table. The list starts empty and is filled by the order loader.
        /// </summary>
        [Ignore]
        public List<DodatnaSifra> DodatneSifre { get; set; } = new List<DodatnaSifra>();
        [Ignore]
        public bool DodatneSifreAny
        {
            get
            {
                return this.DodatneSifre != null && this.DodatneSifre.Any();
            }
        }
        [Ignore]
        public bool IsNaziv1NotEmpty
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Naziv1);
            }
        }
        [Ignore]
        public bool IsNaziv2NotEmpty
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Naziv2);
            }
        }
        [Ignore]
        public string GetRedniBroj
        {
            get
            {
                // Falls back to StavkaId when RedniBroj is zero, the default for a line where it
                // was never set.
                return this.RedniBroj != 0 ? $"{this.RedniBroj}" : $"{this.StavkaId}";
            }
        }

        [Ignore]
		public string NalogInfo
		{
			get;
			set;
		}

		#region [---------Lot i Serijski---------]
		[Ignore]
		public List<SerijskiLotStavke> SerijskiLotLista { get; set; }
        /// <summary>
        /// Total lot quantity, or zero when the lot list is null; two entries of 3 and 2 give 5.
        /// </summary>
        [Ignore]
        public decimal SerijskiLotKolicine
        {
            get
            {
                var lotovi = SerijskiLotLista;
                return lotovi != null ?
                        lotovi.Sum(x => x.Kolicina) :
                        decimal.Zero;
            }
        }
        /// <summary>
        /// Cached button text. While it is empty, the getter rebuilds the text from the lot list on
        /// each read.
        /// </summary>
        string _btnText;
        [Ignore]
        public string SerijskiLotButtonText
        {
            get
            {
                if (!string.IsNullOrEmpty(_btnText))
                    return _btnText;
                else
                    return GetSerijskiLotButtonText();
            }
            set
            {
                _btnText = value;
                OnPropertyChanged(nameof(SerijskiLotButtonText));
            }
        }
        /// <summary>
        /// Any value other than Lot, including NeKoristiSe, gives the "Serijski" prefix. For
        /// example, a Lot line with two entries of 3 and 2 reads "Lot (2/5)".
        /// </summary>
        string GetSerijskiLotButtonText()
        {
            string serijskiLotBtnText = SerijskiLot == ZALVERO.Shared.Constants.VodenjeRobe.Lot ? "Lot" : "Serijski";
            string suffix = " ({0}/{1})";
            serijskiLotBtnText += string.Format(suffix, SerijskiLotLista?.Count() ?? 0, SerijskiLotKolicine);
            return serijskiLotBtnText;
        }
        /// <summary>
        /// Cached lot color. While it equals Color.Default, the getter computes the color on each
        /// read.
        /// </summary>
        Color _serijskiLotColor;
        [Ignore]
        public Color SerijskiLotColor
        {
            get
            {
                if (_serijskiLotColor != Color.Default)
                    return _serijskiLotColor;
                else
                {
                    var color = GetSerijskiLotColor();
                    return color;

                }
            }
            // The assigned value is not stored. The setter always keeps the color computed from
            // current state, so assigning only refreshes the cache and notifies.
            set
            {
                _serijskiLotColor = GetSerijskiLotColor();
                OnPropertyChanged(nameof(SerijskiLotColor));
            }
        }

        /// <summary>
        /// Lines that do not use lots stay Primary. Otherwise the lot total must equal the picked
        /// quantity: 5 picked with lots totalling 4 gives Alert, and lots totalling 5 give Success.
        /// </summary>
        Color GetSerijskiLotColor()
        {
            if (this.SerijskiLot == ZALVERO.Shared.Constants.VodenjeRobe.NeKoristiSe)
                return ZALVERO.Shared.Constants.ColorZALVERO.Primary;

            if (this.SerijskiLotKolicine != this.SlozenaKolicina)
                return ZALVERO.Shared.Constants.ColorZALVERO.Alert;

            return ZALVERO.Shared.Constants.ColorZALVERO.Success;
        }
        #endregion [---------Lot i Serijski---------]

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
            // As with SerijskiLotColor, the setter discards the assigned value and stores a fresh
            // GetStatusColor result.
            set
            {
                _statusColor = GetStatusColor();
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        /// <summary>
        /// Nothing picked gives Alert even when nothing was requested, because that check runs
        /// first. With 10 requested, 10 picked gives Success and 4 gives Warning. Picking 12, more
        /// than requested, falls through to Alert.
        /// </summary>
        private Color GetStatusColor()
        {
            if (this.SlozenaKolicina == decimal.Zero)
                return ZALVERO.Shared.Constants.ColorZALVERO.Alert;
            else if (this.TrazenaKolicina == this.SlozenaKolicina)
                return ZALVERO.Shared.Constants.ColorZALVERO.Success;
            else if (this.TrazenaKolicina > this.SlozenaKolicina)
                return ZALVERO.Shared.Constants.ColorZALVERO.Warning;
            else
                return ZALVERO.Shared.Constants.ColorZALVERO.Alert;

        }

        /// <summary>
        /// Unlike the other colors, this one has no computed fallback; it holds whatever is
        /// assigned and notifies only on change.
        /// </summary>
        Color _highlightColor;
        [Ignore]
        public Color HighlightColor
        {
            get
            {
                return _highlightColor;
            }
            set
            {
                if (_highlightColor != value)
                {
                    _highlightColor = value;
                    OnPropertyChanged(nameof(HighlightColor));
                }
            }
        }

        /// <summary>
        /// Call this after quantities or the lot list change. The three setters store freshly
        /// computed values and raise PropertyChanged for each.
        /// </summary>
        public void UpdateView()
        {
            StatusColor = GetStatusColor();
            SerijskiLotColor = GetSerijskiLotColor();
            this.SerijskiLotButtonText = GetSerijskiLotButtonText();
        }
        #endregion

        #region [---------Metode---------]

        /// <summary>
        /// Moves the line and its children to another order. Lots and extra codes get the new
        /// document id, this StavkaId and SLA as the type, which are the keys the order loader
        /// filters on.
        /// </summary>
        public void UskladiNalogId(int nalogId)
        {
            this.NalogId = nalogId;
            if (this.SerijskiLotLista != null && this.SerijskiLotLista.Any())
            {
                this.SerijskiLotLista.ForEach(x => x.UskladiDokumentIdStavkaId(nalogId, this.StavkaId, TipDokumenta.SLA));
            }
            if (this.DodatneSifre != null && this.DodatneSifre.Any())
            {
                this.DodatneSifre.ForEach(x => x.UskladiDokumentIdStavkaId(nalogId, this.StavkaId, TipDokumenta.SLA));
            }
        }
        #region [---------Rad sa bazom---------]

        /// <summary>
        /// Saves the line, then its lots, then its extra codes, and returns the first result that
        /// contains "Error:". A null child result counts as success, and "1" means everything was
        /// written.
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
                    foreach (var x in this.SerijskiLotLista)
                    {
                        var lotMsg = x.InsertOrUpdate();
                        if (lotMsg != null && lotMsg.Contains("Error:"))
                            return lotMsg;
                    }
                }

                if (this.DodatneSifre != null && this.DodatneSifre.Any())
                {
                    foreach (var y in this.DodatneSifre)
                    {
                        var sifraMsg = y.InsertOrUpdate();
                        if (sifraMsg != null && sifraMsg.Contains("Error:"))
                            return sifraMsg;
                    }
                }
                return "1";
            }
            catch (System.Exception e)
            {
                return $"InsertOrUpdate<NalogZaSlaganje>:Error:EXC: {e.Message}";
            }
        }

		public override string Delete()
		{
			try
			{
				var conn = DependencyService.Get<Interfaces.ISql>().GetConnectionAsync();
				// The delete matches on NalogId and StavkaId, so every stored row with that pair
				// is removed, not only the one with this Id.
				string queryDelete = $"Delete from {nameof(StavkaNalogaZaSlaganje)} " +
					$"WHERE {nameof(NalogId)} = {NalogId} AND {nameof(StavkaId)} = {StavkaId}";
				// The SQL delete starts without waiting. The children are deleted while it runs,
				// and .Result then waits for it.
				var taskDelete = conn.ExecuteAsync(queryDelete);
				
				if (this.SerijskiLotLista != null && this.SerijskiLotLista.Any())
				{
					this.SerijskiLotLista.ForEach(x => x.Delete());
				}
				if (this.DodatneSifre != null && this.DodatneSifre.Any())
				{
					this.DodatneSifre.ForEach(y => y.Delete());
				}
				// Returns the affected row count as text, so one removed row gives "1" and no
				// match gives "0". Child delete results are not looked at.
				var result = taskDelete.Result;
				return result.ToString();
			}
			catch (System.Exception e)
			{
				return $"Delete<Base>:Error:EXC: {e.Message}";
			}
		}

        #endregion

        /// <summary>
        /// Single-line text that the owning order's ToString wraps in braces.
        /// </summary>
        public override string ToString()
        {
            return
                $"[ID: {Id.ToString()};" +
                $" NalogId: {NalogId.ToString()};" +
                $" StavkaId: {StavkaId.ToString()};" +
                $" Naziv: {Naziv};" +
                $" SkladisnoMjesto: {SkladisnoMjesto};" +
                $" TrazenaKolicina: {TrazenaKolicina.ToString()};" +
                $" SlozenaKolicina: {SlozenaKolicina.ToString()}]";
        }

        #endregion
    }

    /// <summary>
    /// Request shape for one line, with lower-case JSON keys.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class StavkaNalogaZaSlaganjeJson
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "stavkaid")]
        public int StavkaId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "trazenakolicina")]
        public decimal TrazenaKolicina { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "slozenakolicina")]
        public decimal SlozenaKolicina { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "serijskilotlista")]
        public List<SerijskiLotStavkeJson> SerijskiLotLista { get; set; }

        /// <summary>
        /// A null line leaves every field at its default and the lot list null.
        /// </summary>
        public StavkaNalogaZaSlaganjeJson(StavkaNalogaZaSlaganje stavka)
        {
            if (stavka != null)
            {
                this.StavkaId = stavka.StavkaId;
                this.SlozenaKolicina = stavka.SlozenaKolicina;
                this.TrazenaKolicina = stavka.TrazenaKolicina;
                this.RobaId = stavka.RobaId;

                // Only Broj and Kolicina of each lot entry are sent. A line without lots leaves
                // the list null instead of empty.
                if (stavka.SerijskiLotLista != null && stavka.SerijskiLotLista.Any())
                {
                    this.SerijskiLotLista = stavka.SerijskiLotLista.Select(x => new SerijskiLotStavkeJson { Broj = x.Broj, Kolicina = x.Kolicina }).ToList();
                }
            }
        }
    }
}
