/*
 * Reads the account state from a response. It uses the payload when present, otherwise the
 * response body itself, and always stamps Info with the current time.
 */
using System.Collections.Generic;
using ZALVERO.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class StanjeRacuna
    {
        public IEnumerable<Konta> Konta { get; set; }
        public InfoDto Info { get; set; }

        public StanjeRacuna(JObject jObject)
        {
            if (jObject != null && jObject["odgovor"] != null)
            {
                var response = jObject["odgovor"];
                if (response["encryptedPayload"] != null)
                {
                    // The cleaned payload must be a JSON array; any other shape throws
                    // InvalidCastException.
                    var mergedObject = (JArray)JsonConvert.DeserializeObject(response["encryptedPayload"].ToString().AESCleanString());
                    Konta = mergedObject.ToObject<IEnumerable<Konta>>();

                    // A missing info block becomes a new InfoDto; either way it is then updated to
                    // now.
                    Info = response?["info"]?.ToObject<InfoDto>() ?? new InfoDto();
                    Info.UpdateToDateTimeNow();
                }
                else
                {
                    // Without a payload, odgovor itself is read as the array of accounts.
                    Konta = response.Value<JArray>().ToObject<IEnumerable<Konta>>();

                    Info = new InfoDto();
                    Info.UpdateToDateTimeNow();
                }
            }
        }
    }
}
