using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    /// <summary>
    /// Order header. Skladiste holds the destination warehouse code.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Narudzba
    {
        public int OsobaID { get; set; }           //Odgovaran za narudžbu / u pravilu indikator partnera
        public string Napomena { get; set; }
        public string Skladiste { get; set; }      //Sifra skladista gdje ide narudžba
    }
}
