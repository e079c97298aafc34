/*
 * Request body that sends NalogZaSlaganje ids under "nalozi", built the same way as the release
 * request.
 */
using ZALVERO.Models.NaloziZaSlaganje;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaPreuzmiNalogeZaSlaganjeIDohvatiStavke : Poruka
    {
        [JsonProperty(PropertyName = "nalozi")]
        public List<NalogZaSlaganjeIdJson> ListaNaloga { get; set; }

        public PorukaPreuzmiNalogeZaSlaganjeIDohvatiStavke(List<NalogZaSlaganje> popisNaloga)
        {
            List<NalogZaSlaganjeIdJson> PopisNalogaZaSlanaganje = new List<NalogZaSlaganjeIdJson>();

            foreach (var nalog in popisNaloga)
            {
                // Only positive NalogId values pass, so ids 7 and 0 send just 7, and an empty list
                // still sends an empty array.
                if (nalog.NalogId > 0)
                {
                    PopisNalogaZaSlanaganje.Add(new NalogZaSlaganjeIdJson(nalog.NalogId));
                }
            }

            ListaNaloga = PopisNalogaZaSlanaganje;
        }
    }
}
