/*
 * Describes one goods item with codes, quantities, prices, per-warehouse Stanja and a SerijskiLot
 * setting, plus two computed display values.
 */
using ZALVERO.Shared.Constants;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Roba
    {
        public int RobaID { get; set; }
        public string Naziv { get; set; }
        public string Ident { get; set; }
        public string KatBroj { get; set; }
        public string Barkod { get; set; }
        public string Sifra { get; set; }
        public decimal Kolicina { get; set; }
        public decimal OsnPak { get; set; }
        public decimal Rezervirano { get; set; }
        public decimal Raspolozivo { get; set; }
        /// <summary>
        /// Defaults to "-", so the unit is not null unless a caller assigns null.
        /// </summary>
        public string JM { get; set; } = "-";
        public decimal VPCijena { get; set; }
        public decimal MPCijena { get; set; }
        /// <summary>
        /// Sum of Rezervirano and Raspolozivo; for example 2 and 3.5 give 5.5.
        /// </summary>
        public decimal Zaliha
        {
            get => Rezervirano + Raspolozivo;
        }
        public List<Stanje> Stanja { get; set; }
        public byte Akcija { get; set; }
        /// <summary>
        /// Any nonzero Akcija gives "*", and zero gives an empty string.
        /// </summary>
        public string AkcijaIndikator
        {
            get
            {
                if (Akcija == 0)
                {
                    return "";
                }
                else
                {
                    return "*";
                }
            }
        }
        public VodenjeRobe SerijskiLot { get; set; }
    }
}
