/*
 * Request body for PRP documents that sends only the given code under "sifraSkladiste", on top of
 * the fields from Poruka.
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaDohvatiPRP : Poruka
    {
        [JsonProperty(PropertyName = "sifraSkladiste")]
        public string SifraSkladista { get; set; }

        public PorukaDohvatiPRP(string sifra)
        {
            SifraSkladista = sifra;
        }
    }
}
