/*
 * Holds the quantities for one Skladiste entry, with a computed Zaliha and three Kolicina limit
 * values. GetDummy returns fixed three-item sample lists built in code.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Stanje
    {
        /// <summary>
        /// GetDummy never sets this, so the sample items keep 0.
        /// </summary>
        public int SkladisteID { get; set; }
        public string Skladiste { get; set; }  //Sifra Skladišta
        public string Naziv { get; set; }      //Naziv skladišta
        public decimal Rezervirano { get; set; }
        public decimal Raspolozivo { get; set; }
        /// <summary>
        /// Sum of Rezervirano and Raspolozivo, recomputed on every read; with no setter it cannot
        /// drift from its parts, and Json.NET writes it but cannot read it back. For example 5 and
        /// 9 give 14.
        /// </summary>
        public decimal Zaliha
        {
            get
            {
                return Rezervirano + Raspolozivo;
            }
        }
        public string SkladisnoMjesto { get; set; }
        /// <summary>
        /// The three Kolicina limits are stored independently of Zaliha and do not affect it.
        /// </summary>
        public decimal KolicinaMin { get; set; }
        public decimal KolicinaOpt { get; set; }
        public decimal KolicinaMax { get; set; }

        /// <summary>
        /// A dummy of 0 selects the first set, and any other byte value, 1 to 255, selects the
        /// second. Each call builds a new list, so a caller can change it without affecting later
        /// calls.
        /// </summary>
        public static List<Stanje> GetDummy(byte dummy = 0)
        {
            if (dummy == 0)
            {
                return new List<Stanje>()
                {
                    new Stanje()
                    {
                        // First set: the Zaliha values of its entries are 0 + 1212121.465 =
                        // 1212121.465, 77 + 72217 = 72294 and 5 + 9 = 14.
                        Skladiste = "0000101",
                        Naziv = "Veleprodaja Rijeka - ali ne ona u centru nego na Kozali kod crkve",
                        Rezervirano = 0,
                        Raspolozivo = 1212121.465m,
                        KolicinaMax = 123456789,
                        KolicinaOpt = 56987,
                        KolicinaMin = 234,
                        SkladisnoMjesto = "SklMj-UXC753"
                    },
                    new Stanje()
                    {
                        Skladiste = "0000102",
                        Naziv = "Maloprodaja Varaždin",
                        Rezervirano = 77,
                        Raspolozivo = 72217,
                        KolicinaMax = 100,
                        KolicinaOpt = 50,
                        KolicinaMin = 10,
                        SkladisnoMjesto = "SklMj-MP456"
                    },
                    new Stanje()
                    {
                        Skladiste = "0000103",
                        Naziv = "Megaprodaj Srbija-Kosovo (Beograd-Niš-Priština)",
                        Rezervirano = 5,
                        Raspolozivo = 9,
                        KolicinaMax = 10,
                        KolicinaOpt = 2,
                        KolicinaMin = 1,
                        SkladisnoMjesto = "SkadisnoMjestoSrbija"
                    }
                };
            }
            else
            {
                return new List<Stanje>()
                {
                    new Stanje()
                    {
                        // Second set reuses the first code of the first set with a different name
                        // and quantities, and replaces the other two codes; its Zaliha values are
                        // 0 + 66.465 = 66.465, 77 + 436 = 513 and 5 + 9 = 14.
                        Skladiste = "0000101",
                        Naziv = "Veleprodaja Rijeka",
                        Rezervirano = 0,
                        Raspolozivo = 66.465m,
                        KolicinaMax = 78945,
                        KolicinaOpt = 123,
                        KolicinaMin = 12,
                        SkladisnoMjesto = "SklMj-UXC753"
                    },
                    new Stanje()
                    {
                        Skladiste = "0000105",
                        Naziv = "Maloprodaja Varaždin- ali ne ona u centru nego na Kozali kod crkve",
                        Rezervirano = 77,
                        Raspolozivo = 436,
                        KolicinaMax = 100,
                        KolicinaOpt = 50,
                        KolicinaMin = 10,
                        SkladisnoMjesto = "SklMj-MP456"
                    },
                    new Stanje()
                    {
                        Skladiste = "0000106",
                        Naziv = "Megaprodaj Srbija-Kosovo (Beograd-Niš-Priština) i nazad do Sarajeva",
                        Rezervirano = 5,
                        Raspolozivo = 9,
                        KolicinaMax = 10,
                        KolicinaOpt = 2,
                        KolicinaMin = 1,
                        SkladisnoMjesto = "SkadisnoMjestoSrbija"
                    }
                };
            }
        }
    }
}
