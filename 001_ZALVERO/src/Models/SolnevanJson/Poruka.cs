using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.SolnevanJson
{
    /// <summary>
    /// Temeljna klasa za JSON (bolja kasnije konstrukcija i rad)
    /// </summary>
    [Preserve(AllMembers = true)]
    public abstract class Poruka
    {
    }
}
