/*
 * Request body that sends NalogZaSlaganje ids under "nalozi", turning each order that is kept into
 * an id-only entry.
 */
using ZALVERO.Models.NaloziZaSlaganje;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaOslobodiNalogeZaSlaganje : Poruka
    {
        [JsonProperty(PropertyName = "nalozi")]
        public List<NalogZaSlaganjeIdJson> ListaNaloga { get; set; }

        public PorukaOslobodiNalogeZaSlaganje(List<NalogZaSlaganje> popisNaloga)
        {
            List<NalogZaSlaganjeIdJson> PopisNalogaZaSlanaganje = new List<NalogZaSlaganjeIdJson>();

            foreach (var nalog in popisNaloga)
            {
                // Zero or negative ids are dropped, so ids 12, 0 and -4 send only 12. If none
                // pass, an empty array is still sent.
                if (nalog.NalogId > 0)
                {
                    PopisNalogaZaSlanaganje.Add(new NalogZaSlaganjeIdJson(nalog.NalogId));
                }
            }

            ListaNaloga = PopisNalogaZaSlanaganje;
        }
    }
}
