/*
 * Top-level reply wrapper that reads the same "socketporuka" key which SocketPoruka.GetJObject
 * writes on outgoing messages.
 */
using Xamarin.Forms.Internals;
using Newtonsoft.Json.Linq;

using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class SocketResponse
    {
        [JsonProperty(PropertyName = "socketporuka")]
        public SocketPorukaResponse SocketPoruka { get; set; }
    }
}
