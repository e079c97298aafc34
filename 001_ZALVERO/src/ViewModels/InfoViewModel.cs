/*
 * Presents one article's details: identifiers, stock totals, the stock entry for the working
 * warehouse, and a price. The constructor reads the working warehouse and a warehouse filter from
 * stored key values. It computes the filtered stock list once for the totals and picks or builds
 * the working-warehouse entry. The other properties are computed on each read and raise no change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALVERO.Helpers;
using ZALVERO.Models;
using ZALVERO.Shared.Constants;

namespace ZALVERO.ViewModels
{
    public class InfoViewModel : BaseViewModel
    {
        private readonly Roba _roba;

        private Skladiste _radnoSkaldiste;

        private IEnumerable<Skladiste> _ostalaSkladista;

        public string Naziv => string.IsNullOrWhiteSpace(_roba?.Naziv) ? "Skenirajte ili unesite identifikator artikla" : _roba.Naziv;

        public string JM => _roba?.JM;

        public string Sifra => _roba?.Sifra;

        public string KatBroj => _roba?.KatBroj;

        public string Barkod => _roba?.Barkod;

        public decimal? OsnPak => _roba?.OsnPak;

        private readonly List<Stanje> stanjaZaIzracunUkupno;
        /// <summary>
        /// The totals add up only the filtered entries. For example, with the filter {A} and
        /// entries A = 5 and B = 3, Raspolozivo is 5. The totals are 0 when there is no article.
        /// </summary>
        public decimal Raspolozivo => stanjaZaIzracunUkupno?.Sum(s => s.Raspolozivo) ?? 0;
        public decimal Rezervirano => stanjaZaIzracunUkupno?.Sum(s => s.Rezervirano) ?? 0;
        public decimal Zaliha => stanjaZaIzracunUkupno?.Sum(s => s.Zaliha) ?? 0;

        public string CijenaPlusValutaTitle => GetCijenaPlusValutaTitle();

        public string CijenaPlusValuta => GetInfoCijenaPlusValuta();

        public Stanje RadnoSkladiste { get; set; }

        public string Skladiste => RadnoSkladiste?.Skladiste;

        public string SkladisnoMjesto => RadnoSkladiste?.SkladisnoMjesto;

        /// <summary>
        /// This uses the same filter as stanjaZaIzracunUkupno: a null or empty filter keeps every
        /// entry. The list is rebuilt on each read.
        /// </summary>
        public List<Stanje> Stanja => _roba?.Stanja?.Where(s => _ostalaSkladista == null || !_ostalaSkladista.Any() || _ostalaSkladista.Any(o => o.Sifra == s.Skladiste)).ToList();

        public InfoViewModel(Roba roba)
        {
            DataHelper.TryParseStringToSkladiste(KeyValueHelper.GetValueByKey(TypeOfKey.RadnoSkladisteInfo), out var skladiste);
            _radnoSkaldiste = skladiste;

            _ostalaSkladista = DataHelper.GetSkladistaFromString(KeyValueHelper.GetValueByKey(TypeOfKey.SkladistaZaliheInfo));

            _roba = roba;
            stanjaZaIzracunUkupno = _roba?.Stanja?.Where(s => _ostalaSkladista == null || !_ostalaSkladista.Any() || _ostalaSkladista.Any(o => o.Sifra == s.Skladiste)).ToList();

            PopuniRadnoSkladiste();
        }

        private void PopuniRadnoSkladiste()
        {
            // SingleOrDefault throws if more than one entry has the working warehouse code. With
            // no working warehouse, it matches entries whose Skladiste is null.
            var stanje = _roba?.Stanja?.SingleOrDefault(s => s.Skladiste == _radnoSkaldiste?.Sifra);
            if (stanje != null)
            {
                RadnoSkladiste = stanje;
            }
            else if (_roba != null)
            {
                // When the article has no entry for the working warehouse, a placeholder entry
                // with zero stock is shown, with a marker appended to its name. Without an
                // article, RadnoSkladiste stays null.
                RadnoSkladiste = new Stanje
                {
                    Skladiste = _radnoSkaldiste?.Sifra,
                    Naziv = $"{_radnoSkaldiste?.Naziv}\n***Artikl nije zaveden na skladištu***",
                };
            }
        }

        /// <summary>
        /// A missing or blank Tip gives a neutral title. "M", in any letter case, selects MP. Every
        /// other value selects VP.
        /// </summary>
        private string GetCijenaPlusValutaTitle()
        {
            if (_radnoSkaldiste == null || string.IsNullOrWhiteSpace(_radnoSkaldiste.Tip))
            {
                return "Cijena:";
            }

            if (string.Equals(_radnoSkaldiste.Tip, "M", StringComparison.OrdinalIgnoreCase))
            {
                return "MP cijena:";
            }

            return "VP cijena:";
        }

        /// <summary>
        /// Unlike the title, a blank Tip falls through to VPCijena here. The price is formatted
        /// with two decimals using App.CurrentCulture, so 1234.5 becomes "1,234.50" in a culture
        /// that groups with commas.
        /// </summary>
        private string GetInfoCijenaPlusValuta() 
        {
            if (_roba == null || _radnoSkaldiste == null)
            {
                return null;
            }

            if (string.Equals(_radnoSkaldiste.Tip, "M", StringComparison.OrdinalIgnoreCase))
            {
                return $"{_roba.MPCijena.ToString("N2", App.CurrentCulture.NumberFormat)} {App.Novac}";
            }

            return $"{_roba.VPCijena.ToString("N2", App.CurrentCulture.NumberFormat)} {App.Novac}";
        }
    }
}
