/*
 * Three action kinds numbered 1 to 3; Preserve keeps every member through linking.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum TypeOfAkcija
    {
        Info = 1,
        Generiranje = 2,
        Dohvat = 3,
    }
}
