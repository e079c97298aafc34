/*
 * Same payload and JSON keys as PorukaGetZalihaRobe, but takes a ready RobaId list instead of
 * parsing a string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaGetZalihaRobeV2 : Poruka
    {
        [JsonProperty(PropertyName = "robe")]
        public List<RobaId> Robe { get; set; }
        [JsonProperty(PropertyName = "tipnaziva")]
        public int TipNaziva { get; set; }
        [JsonProperty(PropertyName = "aktivnoskladiste")]
        public string AktivnoSkladiste { get; set; }
        [JsonProperty(PropertyName = "posini")]
        public string PosIni { get; set; }
        /// <summary>
        /// Stores the caller's list reference without copying or filtering, so later changes to
        /// that list appear when it is serialized; omitted optional arguments become empty strings.
        /// </summary>
        public PorukaGetZalihaRobeV2(List<RobaId> robe, int tipnaziva, string aktivnoSkladiste = "", string posIni = "")
        {
            Robe = robe;
            TipNaziva = tipnaziva;
            AktivnoSkladiste = aktivnoSkladiste;
            PosIni = posIni;
        }
    }
}
