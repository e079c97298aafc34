/*
 * One account balance line: account code, two names, decimal debit and credit, the balance as text
 * and a byte kind. StanjeRacuna fills these from JSON.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Models.Manager
{
    [Preserve(AllMembers = true)]
    public class Konta
    {
        public string Konto { get; set; }
        public string Naziv { get; set; }
        public string Naziv1 { get; set; }
        public decimal Dug { get; set; }
        public decimal Pot { get; set; }
        public string Saldo { get; set; }
        public byte Vrsta { get; set; }
    }
}
