/*
 * Lowercase const keys. inventura_prikaz_zalihe uses underscores while the others are single
 * run-together words, so any match must use each exact spelling.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public static class WandPostavke
    {
        public const string Verzija = "verzija";
        public const string Novac = "novac";
        public const string ObavezanUnosSerijskih = "obavezanunosserijskih";
        public const string InventuraPrikazZalihe = "inventura_prikaz_zalihe";
    };

}
