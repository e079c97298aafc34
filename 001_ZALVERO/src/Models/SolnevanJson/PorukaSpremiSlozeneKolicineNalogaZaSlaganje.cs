/*
 * Request body that sends the given NalogZaSlaganjeStavkeJson list under "nalozi" exactly as
 * passed, with no id filtering.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using ZALVERO.Models.NaloziZaSlaganje;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaSpremiSlozeneKolicineNalogaZaSlaganje : Poruka
    {
        [JsonProperty(PropertyName = "nalozi")]
        public List<NalogZaSlaganjeStavkeJson> ListaNaloga { get; set; }

        public PorukaSpremiSlozeneKolicineNalogaZaSlaganje(List<NalogZaSlaganjeStavkeJson> popisNaloga)
        {
            ListaNaloga = popisNaloga;
        }
    }
}
