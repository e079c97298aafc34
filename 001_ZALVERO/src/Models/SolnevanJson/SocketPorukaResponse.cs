/*
 * Incoming envelope that matches the outgoing one, except that its body is read as an Odgovor
 * under the "odgovor" key.
 */
using ZALVERO.Models.SolnevanJson;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class SocketPorukaResponse
    {
        [JsonProperty(PropertyName = "zaglavlje")]
        public Zaglavlje Zaglavlje { get; set; }
        [JsonProperty(PropertyName = "autorizacija")]
        public Autorizacija Autorizacija { get; set; }
        [JsonProperty(PropertyName = "odgovor")]
        public Odgovor Odgovor { get; set; }
    }
}
