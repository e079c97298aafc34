/*
 * Plain property bag with no behavior: partner ID and name, user ID and name, three text fields
 * for Windows, computer and OS, and integer Program, Verzija, TerminalServer and resolution
 * values.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models
{
    [Preserve(AllMembers = true)]
    public class Korisnik
    {
        public int PartnerID { get; set; }
        public string PartnerNaziv { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string WindowsName { get; set; }
        public string ComputerName { get; set; }
        public string OS { get; set; }
        public int Program { get; set; }
        public int Verzija { get; set; }
        public int TerminalServer { get; set; }
        public int RezolucijaX { get; set; }
        public int RezolucijaY { get; set; }
    }
}
