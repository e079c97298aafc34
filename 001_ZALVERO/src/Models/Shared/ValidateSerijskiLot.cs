/*
 * Request and response shapes for checking a serial or lot number against an article. The request
 * pairs the number with RobaId, and the response adds a status and an expiry. GetObject pulls that
 * response out of a reply JObject.
 */
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace ZALVERO.Models.Shared
{
    [Preserve(AllMembers = true)]
    public class ValidateSerijskiLot
    {
        [JsonProperty(PropertyName = "broj")]
        public string Broj { get; set; }

        [JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }

        public ValidateSerijskiLot()
        { }

        public ValidateSerijskiLot(string broj, int robaId)
        {
            Broj = broj;
            RobaId = robaId;
        }
    }

    [Preserve(AllMembers = true)]
    public class ValidateSerijskiLotResponse
    {
        /// <summary>
        /// Reads the "odgovor.serijskilotlista" token. A missing token gives null, and otherwise
        /// only the first element is returned, or null if the array is empty.
        /// </summary>
        public static ValidateSerijskiLotResponse GetObject(JObject poruka)
        {
            var listOrNull = poruka["odgovor"].SelectToken("serijskilotlista");
            if (listOrNull is null) { return null; }

            var parsedList = listOrNull.ToObject<List<ValidateSerijskiLotResponse>>();
            if (parsedList is null) { return null; }

            return parsedList.FirstOrDefault();
        }

        [JsonProperty(PropertyName = "broj")]
        public string Broj { get; set; }

        [JsonProperty(PropertyName = "robaid")]
        public int RobaId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// This key is written with a capital R, unlike the other lowercase keys.
        /// </summary>
        [JsonProperty(PropertyName = "Rok")]
        public string Rok { get; set; }
    }
}
