/*
 * Poruka carrying an ID list under robe plus tipnaziva, aktivnoskladiste and posini values; the
 * constructor parses the list from a semicolon-separated string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaGetZalihaRobe : Poruka
    {
        [JsonProperty(PropertyName = "robe")]
        public List<RobaId> Robe { get; set; }
        [JsonProperty(PropertyName = "tipnaziva")]
        public int TipNaziva { get; set; }
        [JsonProperty(PropertyName = "aktivnoskladiste")]
        public string AktivnoSkladiste { get; set; }
        [JsonProperty(PropertyName = "posini")]
        public string PosIni { get; set; }
        /// <summary>
        /// Example: "12;;34" with tipnaziva 1 gives Robe [12, 34] and empty strings for the two
        /// omitted arguments, so those serialize as "" rather than null; a null popis throws.
        /// </summary>
        public PorukaGetZalihaRobe(string popis, int tipnaziva, string aktivnoSkladiste = "", string posIni = "")
        {
            var robe = new List<RobaId>();
            foreach (string item in popis.Split(';'))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    robe.Add(new RobaId(item));
                }
            }
            Robe = robe;
            TipNaziva = tipnaziva;
            AktivnoSkladiste = aktivnoSkladiste;
            PosIni = posIni;
        }
    }
}
