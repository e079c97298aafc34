/*
 * SQLite row for one line item of a document. The [Ignore] properties are not stored; they compute
 * retail price and amount on each read and format them with the current culture plus App.Novac.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZALVERO.Helpers;
using ZALVERO.Interfaces;
using ZALVERO.Pages;
using ZALVERO.Shared.Constants;

namespace ZALVERO.Models.Db
{
    [Preserve(AllMembers = true)]
    public class Stavke
    {
        /// <summary>
        /// Nullable, and IsNullOrEmpty treats a missing Id, like a blank Ident, as an empty item.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public int RobaId { get; set; }
        public int DocId { get; set; }
        public int Index { get; set; }
        public string Ident { get; set; }
        public string Naziv { get; set; }
        public string Zaliha { get; set; }
        public string Kolicina { get; set; }
        public string Napomena { get; set; }
        public decimal MPCijena { get; set; }

        [Ignore] public string MPCijenaPlusValuta { get => MPCijena.ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac; }
        [Ignore] public decimal MPIznos { get => GetMPIznos(); } // koliki je mp iznos u stavki u ovisnosti o koliciniji
        [Ignore] public string MPIznosPlusValuta => MPIznos.ToString("N2", App.CurrentCulture.NumberFormat) + " " + App.Novac;

        /// <summary>
        /// Kolicina is parsed with the current culture and no sign allowed; a failed parse leaves
        /// 0, so the amount is 0. For example, Kolicina "2,5" under a ',' culture and MPCijena 3.99
        /// give 9.975, rounded away from zero to 9.98.
        /// </summary>
        private decimal GetMPIznos()
        {
            decimal kolicina;
            decimal.TryParse(this.Kolicina, NumberStyles.AllowDecimalPoint, App.CurrentCulture.NumberFormat, out kolicina);
            return Math.Round(kolicina * this.MPCijena, 2, MidpointRounding.AwayFromZero);
        }

        public bool IsNullOrEmpty()
        {
            return this == null || string.IsNullOrWhiteSpace(this.Ident) || !this.Id.HasValue;
        }

        /// <summary>
        /// Copies six fields from another item, while Id, DocId, Index and Napomena keep their
        /// current values.
        /// </summary>
        public void UpdateProperties(Stavke _stavka)
        {
            Ident = _stavka.Ident;
            Kolicina = _stavka.Kolicina;
            Naziv = _stavka.Naziv;
            Zaliha = _stavka.Zaliha;
            this.RobaId = _stavka.RobaId;
            this.MPCijena = _stavka.MPCijena;
        }

        public Stavke() {}
    }
}
