/*
 * STO 1059 and KOU 1068 equal 1000 plus their TipDokumenta codes, 59 and 68.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{

    [Preserve(AllMembers = true)]
    public enum TypeOfPravo
    {
        Default = 0,
        STO = 1059,
        KOU = 1068
    }
}
