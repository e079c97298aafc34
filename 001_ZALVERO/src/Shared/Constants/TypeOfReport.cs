/*
 * Two report kinds, IOS 1 and Dospijeca 2, kept through linking.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum TypeOfReport
    {
        IOS = 1,
        Dospijeca = 2
    }
}
