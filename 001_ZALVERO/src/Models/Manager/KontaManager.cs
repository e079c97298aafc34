/*
 * Holds two account lists, Potrazna and Dugovna, each of code-and-name pairs.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class KontaManager
    {
        public IEnumerable<KontoJson> Potrazna { get; set; }
        public IEnumerable<KontoJson> Dugovna { get; set; }
    }
}
