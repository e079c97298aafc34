/*
 * Builds a Poruka that lists ident codes under the JSON key robe, each tagged with the same
 * partner ID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaGetRobaId : Poruka
    {
        [JsonProperty(PropertyName = "robe")]
        public List<RobaIdent> Ident { get; set; }
        /// <summary>
        /// Splits popis on ';' and skips empty pieces, so "A;;B;" gives two entries; a null popis
        /// throws.
        /// </summary>
        public PorukaGetRobaId(string popis, int partnerid = 0)
        {
            var robe = new List<RobaIdent>();
            foreach (string item in popis.Split(';'))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    robe.Add(new RobaIdent(item, partnerid));
                }
            }
            Ident = robe;
        }
    }
}
