/*
 * Request body listing PRP documents by id only. The constructor reduces the given PripremaPrimke
 * list through PripremaPrimkeIdJson.GetIdListFromPrpList and sends the result as "listaprp".
 */
using ZALVERO.Models.PripremePrimki;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaListaPrpId : Poruka
    {
        [JsonProperty(PropertyName = "listaprp")]
        public List<PripremaPrimkeIdJson> ListaPrp { get; set; }

        public PorukaListaPrpId(List<PripremaPrimke> inputList)
        {
            ListaPrp = PripremaPrimkeIdJson.GetIdListFromPrpList(inputList);
        }
    }
}
