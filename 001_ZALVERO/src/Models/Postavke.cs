/*
 * Settings read from JSON; only InventuraPrikazZalihe has an explicit key, and the others match by
 * property name.
 */
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Postavke
    {
        public int Verzija { get; set; }
        public string Novac { get; set; }
        public IEnumerable<string> ObavezanUnosSerijskih { get; set; }
        [JsonProperty(PropertyName = "inventura_prikaz_zalihe")]
        public bool InventuraPrikazZalihe { get; set; }
    }
}
