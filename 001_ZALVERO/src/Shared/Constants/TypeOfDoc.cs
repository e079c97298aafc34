/*
 * Names the document types as string constants and offers one helper that tests a type string
 * against the Narudzba value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public static class TypeOfDoc
    {
        public static readonly string NARUDZBA = "Narudzba";
        public static readonly string INVENTURA = "Inventura";
        public static readonly string POS = "POS";
        public static readonly string NALOZI = "NaloziZaSlaganje";
        public static readonly string INFO = "Info";

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so null or differently cased input returns
        /// false.
        /// </summary>
        public static bool IsNarudzba(string type)
        {
            return type == NARUDZBA;
        }
    }
}
