/*
 * Carries three strings that Json.NET writes under the lowercase keys login, password and
 * tipkorisnika; it has no behavior.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class Autorizacija
    {
        [JsonProperty(PropertyName = "login")]
        public string Login { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "tipkorisnika")]
        public string TipKorisnika { get; set; }
    }
}
