/*
 * Fills four strings, by position, from a string array that has already been split.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class PostavkePosaScan
    {
        public string Header { get; set; }
        public string Skladiste { get; set; }
        public string Pos { get; set; }
        public string PosIni { get; set; }
        /// <summary>
        /// Needs at least four elements; a shorter array throws IndexOutOfRangeException, and extra
        /// elements are ignored.
        /// </summary>
        public PostavkePosaScan(string[] stringArray)
        {
            Header = stringArray[0];
            Skladiste = stringArray[1];
            Pos = stringArray[2];
            PosIni = stringArray[3];
        }
    }
}
