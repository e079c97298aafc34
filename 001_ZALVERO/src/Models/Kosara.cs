/*
 * Holds one basket line as strings plus a RobaID, and turns it into either a semicolon-separated
 * record or JSON.
 */
using ZALVERO.Models.Db;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Kosara
    {
        public Kosara() { }
        /// <summary>
        /// Optional values default to empty strings, RobaID to 0 and JM to "-"; the parameterless
        /// constructor leaves the strings, JM included, null.
        /// </summary>
        public Kosara(string sifrakosare, string kolicina = "", string izvor = "", string index = "", string napomena = "", string zaliha = "", string naziv = "", int robaid = 0, string jm = "-")
        {
            SifraKosare = sifrakosare;
            Kolicina = kolicina;
            Izvor = izvor;
            Index = index;
            Napomena = napomena;
            Zaliha = zaliha;
            Naziv = naziv;
            RobaID = robaid;
            JM = jm;
        }
        /// <summary>
        /// Copies every field from another instance; a null kosara throws NullReferenceException.
        /// </summary>
        public Kosara(Kosara kosara)
        {
            SifraKosare = kosara.SifraKosare;
            Kolicina = kosara.Kolicina;
            Izvor = kosara.Izvor;
            Index = kosara.Index;
            Napomena = kosara.Napomena;
            Zaliha = kosara.Zaliha;
            Naziv = kosara.Naziv;
            RobaID = kosara.RobaID;
            JM = kosara.JM;
        }
        public string SifraKosare { get; set; }
        public string Kolicina { get; set; }
        public string Izvor { get; set; }
        public string Index { get; set; }
        public string Napomena { get; set; }
        public string Zaliha { get; set; }
        public string Naziv { get; set; }
        public int RobaID { get; set; }
        public string JM { get; set; }

        public bool ShowNapomena
        {
            get { return string.IsNullOrEmpty(Napomena) ? false : true; }
        }

        /// <summary>
        /// True when SifraKosare or Kolicina is null, empty or only whitespace.
        /// </summary>
        public bool IsNullOrEmpty()
        {
            if (this == null || string.IsNullOrWhiteSpace(this.SifraKosare) || string.IsNullOrWhiteSpace(this.Kolicina))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins nine fields in fixed order, with nulls written as empty text. Example: new
        /// Kosara("A1", "2") gives "A1;2;;;;;;0;-".
        /// </summary>
        public string DokumentString
        {
            get { return string.Join(";", SifraKosare, Kolicina, Izvor, Index, Napomena, Zaliha, Naziv, RobaID, JM); }
        }
        /// <summary>
        /// Json.NET also writes the get-only ShowNapomena and DokumentString properties.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
