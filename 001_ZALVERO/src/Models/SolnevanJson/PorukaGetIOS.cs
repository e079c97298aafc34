/*
 * Builds a request whose "ios" array holds three objects, each with a single property.
 */
using ZALVERO.Shared.Constants;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;


namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaGetIOS : Poruka
    {
        [JsonProperty(PropertyName = "ios")]
        public List<JObject> PostavkeIOS { get; set; }

        public PorukaGetIOS(TypeOfReport report, TypeOfAkcija akcija, string konto)
        {
            // Each value gets its own object, in the order report, akcija, konto, so the array
            // serializes as three separate one-key objects rather than one combined object.
            List<JObject> list = new List<JObject>()
            {
                new JObject(new JProperty("report", report)),
                new JObject(new JProperty("akcija", akcija)),
                new JObject(new JProperty("konto", konto))
            };

            PostavkeIOS = list;
        }
    }
}
