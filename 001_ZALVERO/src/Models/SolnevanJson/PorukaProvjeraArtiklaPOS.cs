/*
 * Request body that sends an ident, a code and a posIni value. The constructor's sifraSkladiste
 * parameter goes out under the differently named key "aktivnoskladiste".
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaProvjeraArtiklaPOS : Poruka
    {
        [JsonProperty(PropertyName = "ident")]
        public string Ident { get; set; }
        [JsonProperty(PropertyName = "aktivnoskladiste")]
        public string AktivnoSkladiste { get; set; }
        [JsonProperty(PropertyName = "posini")]
        public string PosIni { get; set; }

        public PorukaProvjeraArtiklaPOS(string ident, string sifraSkladiste, string posIni)
        {
            Ident = ident;
            AktivnoSkladiste = sifraSkladiste;
            PosIni = posIni;
        }

    }
}
