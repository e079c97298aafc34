/*
 * Request body pairing a TypeOfZahtjev with a TypeOfPravo under "zahtjevbroj" and "pravobroj".
 * Without a converter attribute, Json.NET writes both as numbers unless the serializer settings
 * add one.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaProvjeriPravaPristupa : Poruka
    {
        [JsonProperty(PropertyName = "zahtjevbroj")]
        public TypeOfZahtjev ZahtjevBroj { get; set; }

        [JsonProperty(PropertyName = "pravobroj")]
        public TypeOfPravo PravoBroj { get; set; }

        public PorukaProvjeriPravaPristupa(TypeOfZahtjev zahtjevId, TypeOfPravo pravo)
        {
            ZahtjevBroj = zahtjevId;
            PravoBroj = pravo;
        }
    }
}
