/*
 * Holds a person record with name, password, partner and address fields, all stored as strings;
 * Preserve keeps every member when the linker trims the app.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO
{
    [Preserve(AllMembers = true)]
    public class Osoba
    {
        public string OsobaID{get;set;}

        public string Ime{get;set;}

        public string Prezime{get;set;}

        public string PartnerNaziv{get;set;}

        public string Lozinka{get;set;}

        public string PartnerID{get;set;}

        public string Adresa{get;set;}

        public string Mjesto{get;set;}
    }
}
