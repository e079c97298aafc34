/*
 * Builds the statistics report from one response token: column titles and rows from the payload,
 * plus an info block.
 */
using System.Collections.Generic;
using ZALVERO.Helpers;
using ZALVERO.Shared.Constants;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class ReportIOS
    {
        public NasloviKolona Naslovi { get; set; }
        public IEnumerable<StatistikaIOS> Statistika { get; set; }
        public InfoDto Info { get; set; }
        public TypeOfReport Tip { get; set; }

        public ReportIOS(JToken odgovor, TypeOfReport report)
        {
            Tip = report;
            // A null response leaves everything but Tip null.
            if (odgovor != null)
            {
                // The payload string passes through AESCleanString and is parsed as a JSON object.
                // Titles and rows are each optional inside it.
                if (odgovor["encryptedPayload"] != null)
                {
                    var mergedObject = JsonConvert.DeserializeObject<JObject>(odgovor["encryptedPayload"].ToString().AESCleanString());
                    if (mergedObject["NasloviKolona"] != null)
                        Naslovi = mergedObject["NasloviKolona"].ToObject<NasloviKolona>();
                    if (mergedObject["Statistika"] != null)
                        Statistika = mergedObject["Statistika"].Value<JArray>().ToObject<IEnumerable<StatistikaIOS>>();
                }
                // Info is read independently of the payload, so it can be set even without one.
                if (odgovor["info"] != null)
                    Info = odgovor["info"].ToObject<InfoDto>();
            }
        }
    }
}
