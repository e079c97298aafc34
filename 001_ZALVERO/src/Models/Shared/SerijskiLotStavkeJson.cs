/*
 * Wire shape of a serial or lot entry that carries only "broj" and "kolicina", with no ids or
 * expiry.
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;


namespace ZALVERO.Models.Shared
{
    [Preserve(AllMembers = true)]
    public class SerijskiLotStavkeJson
    {
        [JsonProperty(PropertyName = "broj")]
        public string Broj { get; set; }
        [JsonProperty(PropertyName = "kolicina")]
        public decimal Kolicina { get; set; }
    }
}
