/*
 * Four scan kinds numbered 1 to 4; Preserve stops the linker from trimming them.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum TypeOfScan
    {
        Test = 1,
        PostavkeProfila = 2,
        PostavkePOSa = 3,
        NarudzbaArtikl = 4
    }
}
