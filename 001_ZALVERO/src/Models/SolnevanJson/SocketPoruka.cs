/*
 * Outgoing socket envelope made of a header, authorization and a body of any type. GetJObject
 * serializes the whole envelope and nests it under a top-level "socketporuka" key.
 */
using ZALVERO.Models.NaloziZaSlaganje;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;

using Newtonsoft.Json.Linq;
using ZALVERO.Models.SolnevanJson;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class SocketPoruka
    {

        [JsonProperty(PropertyName = "zaglavlje")]
        public Zaglavlje Zaglavlje { get; set; }
        [JsonProperty(PropertyName = "autorizacija")]
        public Autorizacija Autorizacija { get; set; }
        [JsonProperty(PropertyName = "poruka")]
        public object Poruka { get; set; }

        public SocketPoruka()
        {
        }
        public SocketPoruka(Zaglavlje zaglavlje, Autorizacija autorizacija)
        {
            Zaglavlje = zaglavlje;
            Autorizacija = autorizacija;
        }

        public JObject GetJObject()
        {
            // The wrapper key matches the one SocketResponse reads on replies.
            return new JObject() { { "socketporuka", JObject.FromObject(this) } };
        }
    }
}
