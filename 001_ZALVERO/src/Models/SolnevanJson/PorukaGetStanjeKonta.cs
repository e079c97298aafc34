/*
 * Poruka whose konta array holds one object, brojstatistike, with a default of 1; for example new
 * PorukaGetStanjeKonta(3) writes {"konta":[{"brojstatistike":3}]}.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaGetStanjeKonta : Poruka
    {
        [JsonProperty(PropertyName = "konta")]
        public List<JObject> PostavkeKonta { get; set; }
        public PorukaGetStanjeKonta(int brojStatistike = 1) 
        {
            var popis = new List<JObject>()
            {
                new JObject(new JProperty("brojstatistike", brojStatistike))
            };
            PostavkeKonta = popis;
        }
    }
}
