/*
 * Two values, Potrazna 1 and Dugovna 2, kept from linker removal.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum TypeOfKonto
    {
        Potrazna = 1,
        Dugovna = 2,
    }
}
