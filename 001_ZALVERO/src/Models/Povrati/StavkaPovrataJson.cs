/*
 * Copies one StavkaPovrata into a JSON-shaped object with lowercase property names, turning its
 * serial/lot entries into SerijskiLotStavkeJson items.
 */
using ZALVERO.Models.Shared;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ZALVERO.Models.Povrati
{
    public class StavkaPovrataJson
    {
        [JsonProperty(PropertyName = "stavkaid")]
        public int StavkaId { get; set; }

        [JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }

        [JsonProperty(PropertyName = "kolicina")]
        public decimal Kolicina { get; set; }

        [JsonProperty(PropertyName = "napomena")]
        public string Napomena { get; set; }

        [JsonProperty(PropertyName = "serijskilotlista")]
        public List<SerijskiLotStavkeJson> SerijskiLotLista { get; set; }

        public StavkaPovrataJson(StavkaPovrata _stavka)
        {
            // A null item keeps the defaults: zero ids and quantity, a null note and a null list.
            if (_stavka != null)
            {
                this.StavkaId = _stavka.StavkaId;
                this.RobaId = _stavka.RobaId;
                this.Kolicina = _stavka.Kolicina;
                this.Napomena = _stavka.Napomena;
            }

            // A missing or empty serial/lot list stays null rather than becoming an empty list.
            if (_stavka != null && _stavka.SerijskiLotLista != null && _stavka.SerijskiLotLista.Any())
            {
                // Each entry carries over only Broj and Kolicina, and ToList builds a separate
                // list, so later additions to the source list do not appear here.
                this.SerijskiLotLista = _stavka.SerijskiLotLista.Select(x => new SerijskiLotStavkeJson()
                {
                    Broj = x.Broj,
                    Kolicina = x.Kolicina
                }).ToList();
            }
        }
    }
}
