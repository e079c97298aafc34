/*
 * Poruka payload holding one string, which the constructor sets and which is written under the
 * JSON key echo.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaEcho : Poruka
    {
        [JsonProperty(PropertyName = "echo")]
        public string Echo { get; set; }
        public PorukaEcho(string input)
        {
            Echo = input;
        }
    }
}
