/*
 * Request body whose "postavke" array is the given string list itself. Because it is held by
 * reference, changes made before serialization are sent too.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaPostavke : Poruka
    {
        [JsonProperty(PropertyName = "postavke")]
        public List<string> ListaPostavki { get; set; }

        public PorukaPostavke(List<string> listaPostavki)
        {
            this.ListaPostavki = listaPostavki;
        }
    }
}
