/*
 * Poruka with no members, so Json.NET writes it as {}.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    [Preserve(AllMembers = true)]
    public class PorukaEmpty : Poruka
    {
    }
}
