/*
 * Item line of an outgoing document, serialized with lowercase JSON names. It can be built from a
 * return item, copying its serial/lot entries into their JSON form.
 */
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using ZALVERO.Models.Povrati;
using ZALVERO.Models.Shared;

namespace ZALVERO.Models.Dto.Dokumenti
{
    public class StavkaDto
    {
        [JsonProperty(PropertyName = "stavkaid")]
        public int StavkaId { get; set; }
        [JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }
        [JsonProperty(PropertyName = "kolicina")]
        public decimal Kolicina { get; set; }
        /// <summary>
        /// A null Napomena or SerijskiLotLista is left out of the JSON entirely instead of being
        /// sent as null.
        /// </summary>
        [JsonProperty(PropertyName = "napomena", NullValueHandling = NullValueHandling.Ignore)]
        public string Napomena { get; set; }
        [JsonProperty(PropertyName = "serijskilotlista", NullValueHandling = NullValueHandling.Ignore)]
        public List<SerijskiLotStavkeJson> SerijskiLotLista { get; set; }

        /// <summary>
        /// Serializacija json objekta
        /// </summary>
        public StavkaDto() { }
        /// <summary>
        /// Povrat POV/KOU
        /// </summary>
        /// <param name="_stavka"></param>
        public StavkaDto(StavkaPovrata _stavka)
        {
            // A null item leaves every field at its default: zero ids and quantity, null note and
            // list.
            if (_stavka != null)
            {
                StavkaId = _stavka.StavkaId;
                RobaId = _stavka.RobaId;
                Kolicina = _stavka.Kolicina;
                Napomena = _stavka.Napomena;
            }
            // An empty source list is treated like a null one, so the list stays null and the key
            // is omitted. Only Broj and Kolicina are copied into new objects.
            if (_stavka != null && _stavka.SerijskiLotLista != null && _stavka.SerijskiLotLista.Any())
            {
                SerijskiLotLista = _stavka.SerijskiLotLista.Select(x => new SerijskiLotStavkeJson()
                {
                    Broj = x.Broj,
                    Kolicina = x.Kolicina
                }).ToList();
            }
        }
    }
}
