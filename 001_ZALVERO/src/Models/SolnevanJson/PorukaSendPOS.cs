/*
 * Request body for POS that turns each line's text quantity into a decimal paired with RobaId
 * under "robe". It also copies the description and GUID from the given Dokument.
 */
using ZALVERO.Models.Db;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaSendPOS : Poruka
    {
        [JsonProperty(PropertyName = "robe")]
        public List<RobaIdWithKolicina> Robe { get; set; }
        [JsonProperty(PropertyName = "sifrapos")]
        public string SifraPOS { get; set; }
        [JsonProperty(PropertyName = "opis")]
        public string Opis { get; set; }
        [JsonProperty(PropertyName = "guid")]
        public string GUID { get; set; }

        public PorukaSendPOS(List<Stavke> popis, string sifra, Dokument doc) 
        {
            List<RobaIdWithKolicina> robe = new List<RobaIdWithKolicina>();

            foreach (var item in popis)
            {
                // Parsing uses App.CurrentCulture and allows only a decimal separator, with no
                // sign, group separator or surrounding spaces. A line that fails to parse is
                // skipped silently, so "2,5" passes in a comma culture while "-1" or " 3" never
                // do.
                if (decimal.TryParse(item.Kolicina,
                    System.Globalization.NumberStyles.AllowDecimalPoint,
                    App.CurrentCulture.NumberFormat,
                    out decimal kolicina))
                {
                    robe.Add(new RobaIdWithKolicina(item.RobaId, kolicina));
                }
            }
            Robe = robe;
            SifraPOS = sifra;
            Opis = doc.Opis;
            GUID = doc.GUID;
        }
    }
}
