/*
 * Request body that sends the code passed to the constructor as "sifraSkladiste", next to whatever
 * Poruka itself contributes.
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaDohvatiNalogeZaSlaganje : Poruka
    {
        [JsonProperty(PropertyName = "sifraSkladiste")]
        public string SifraSkladista { get; set; }

        public PorukaDohvatiNalogeZaSlaganje(string sifra)
        {
            SifraSkladista = sifra;
        }
    }
}
