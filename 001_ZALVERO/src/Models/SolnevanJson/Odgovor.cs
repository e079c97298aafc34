/*
 * The reply body of a socket message as read from JSON. Next to status, error and info it may
 * carry an article list, an encrypted payload string and a deferred value.
 */
using ZALVERO.Models.Manager;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class Odgovor
    {
        /// <summary>
        /// Any key absent from the reply leaves its property null.
        /// </summary>
        [JsonProperty(PropertyName = "robe")]
        public List<Roba> Robe { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
        /// <summary>
        /// Šifrirano
        /// </summary>
        [JsonProperty(PropertyName = "encryptedpayload")]
        public string EncryptedPayload { get; set; }

        [JsonProperty(PropertyName = "info")]
        public InfoDto Info { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }

        [JsonProperty(PropertyName = "deferred")]
        public string Deferred { get; set; }
    }
}
