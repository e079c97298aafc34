/*
 * Request body that wraps one PripremaPrimke under "prp", converted by PripremaPrimkeStavkeJson's
 * constructor so the payload takes that JSON shape.
 */
using ZALVERO.Models.PripremePrimki;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaPosaljiPRP : Poruka
    {
        [JsonProperty(PropertyName = "prp")]
        public PripremaPrimkeStavkeJson PripremaPrimke { get; set; }

        public PorukaPosaljiPRP(PripremaPrimke prp)
        {
            PripremaPrimke = new PripremaPrimkeStavkeJson(prp);
        }
    }
}
