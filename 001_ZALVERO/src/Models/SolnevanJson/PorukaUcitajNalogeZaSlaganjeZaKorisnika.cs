/*
 * Request body carrying only the code passed in, under the "sifraSkladiste" key, beside the fields
 * from Poruka.
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaUcitajNalogeZaSlaganjeZaKorisnika : Poruka
    {
        [JsonProperty(PropertyName = "sifraSkladiste")]
        public string SifraSkladista { get; set; }

        public PorukaUcitajNalogeZaSlaganjeZaKorisnika(string sifra)
        {
            SifraSkladista = sifra;
        }
    }
}
