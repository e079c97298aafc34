/*
 * Header of every socket message. It carries two numeric kinds and a TypeOfZahtjev value, along
 * with the sender name, the target group and channel, and the channel the reply should go to.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class Zaglavlje
    {
        [JsonProperty(PropertyName = "tipporuke")]
        public int TipPoruke { get; set; }

        [JsonProperty(PropertyName = "tipzahtjeva")]
        public int TipZahtjeva { get; set; }

        /// <summary>
        /// With no converter attribute this enum goes out as its number, like the two int fields
        /// above it, unless the serializer settings say otherwise.
        /// </summary>
        [JsonProperty(PropertyName = "zahtjev")]
        public TypeOfZahtjev Zahtjev { get; set; }

        [JsonProperty(PropertyName = "nazivposiljatelja")]
        public string NazivPosiljatelja { get; set; }

        [JsonProperty(PropertyName = "primateljgrupa")]
        public string PrimateljGrupa { get; set; }

        [JsonProperty(PropertyName = "primateljkanal")]
        public string PrimateljKanal { get; set; }

        [JsonProperty(PropertyName = "odgovorposlatinakanal")]
        public string OdgovorPoslatiNaKanal { get; set; }
    }
}
