/*
 * Wraps a Povrat as a JSON-shaped object: the header goes through Dto.ZaglavljeDto and each item
 * through StavkaPovrataJson, under lowercase JSON names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace ZALVERO.Models.Povrati
{
    public class PovratJson
    {
        [JsonProperty(PropertyName = "zaglavlje")]
        public Dto.ZaglavljeDto Zaglavlje { get; private set; }

        [JsonProperty(PropertyName = "stavke")]
        public List<StavkaPovrataJson> Stavke { get; private set; }

        public PovratJson(Povrat povrat)
        {
            if (povrat != null)
            {
                this.Zaglavlje = new Dto.ZaglavljeDto(povrat);
                // An absent or empty item list leaves Stavke null, not an empty list, and a null
                // povrat leaves both properties null.
                if (povrat.Stavke != null && povrat.Stavke.Any())
                {
                    this.Stavke = new List<StavkaPovrataJson>();
                    foreach (StavkaPovrata stavka in povrat.Stavke)
                    {
                        this.Stavke.Add(new StavkaPovrataJson(stavka));
                    }
                }
            }
        }
    }
}
