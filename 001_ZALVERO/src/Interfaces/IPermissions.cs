/*
 * Declares checking and requesting all the app's permissions, each answering with a bool.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Interfaces
{
    [Preserve(AllMembers = true)]
    public interface IPermissions
    {
        bool CheckAll();
        bool GrantAll();
    }
}
