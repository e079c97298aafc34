/*
 * Row for a warehouse list. The class has no access modifier, so it is internal and visible only
 * inside this assembly.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.ListViewItem
{
    [Preserve(AllMembers = true)]
    class SkladisteItem
    {
        public int SkladistaInventuraID { get; set; }
        public string Skladiste { get; set; }
        public string Naziv { get; set; }
        public string Adresa { get; set; }
        public string Warning { get; set; }
        public string Image { get; set; }
    }
}
