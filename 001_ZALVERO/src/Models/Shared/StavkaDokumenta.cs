/*
 * A general document line that adds Ident and BrojStavki to the fields inherited from StavkaBase.
 */
using Xamarin.Forms.Internals;
using PropertyChanged;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace ZALVERO.Models.Shared
{
    public class StavkaDokumenta : StavkaBase
    {
        public string Ident { get; set; }
        public int BrojStavki { get; set; }
    }
}
