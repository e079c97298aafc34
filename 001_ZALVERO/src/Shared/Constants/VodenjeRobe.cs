/*
 * Three values: NeKoristiSe 0, Lot 1 and Serijski 2, with 0 as the default.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum VodenjeRobe
    {
        NeKoristiSe = 0,
        Lot = 1,
        Serijski = 2
    }
}
