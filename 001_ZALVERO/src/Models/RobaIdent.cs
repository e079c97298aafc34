/*
 * Carries an ident code and a partner ID under the JSON keys ident and partner.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class RobaIdent
    {
        [JsonProperty(PropertyName = "ident")]
        public string Ident { get; set; }
        [JsonProperty(PropertyName = "partner")]
        public int PartnerID { get; set; }
        /// <summary>
        /// Leaves PartnerID at its default of 0.
        /// </summary>
        public RobaIdent(string _ident)
        {
            Ident = _ident;
        }
        public RobaIdent(string _ident, int partnerid)
        {
            Ident = _ident;
            PartnerID = partnerid;
        }
    }
}
