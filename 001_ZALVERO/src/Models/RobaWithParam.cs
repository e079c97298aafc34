/*
 * Bundles one Roba with its ZalihaMinus and PrikazRaspoloziveZalihe settings; RobeWithParam
 * converts it to list form.
 */
using ZALVERO.Shared.Constants;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class RobaWithParam
    {
        public Roba Roba { get; set; }
        public TipBlagajne ZalihaMinus { get; set; }
        public PrikazZalihePOS PrikazRaspoloziveZalihe { get; set; }
    }
}
