/*
 * Sort option labels held as const strings. The direction is part of the text, as in Datum
 * (uzlazno) versus Datum (silazno), so a match needs the exact string, diacritics included.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public static class TypeOfSort
    {
        public const string BrojStavke = "Broj stavke";
        public const string BrojNaloga = "Broj naloga";
        public const string NazivStavke = "Naziv";
        public const string SkladisnoMjesto = "Skladišno mjesto";
        public const string Barkod = "Barkod";
        public const string Kataloski = "Kataloški broj";
        public const string Sifra = "Šifra";
        public const string BrojUzlazno = "Broj (uzlazno)";
        public const string BrojSilazno = "Broj (silazno)";
        public const string DatumUzlazno = "Datum (uzlazno)";
        public const string DatumSilazno = "Datum (silazno)";
        public const string KupacUzlazno = "Kupac (uzlazno)";
        public const string KupacSilazno = "Kupac (silazno)";
        public const string DobavljacUzlazno = "Dobavljač (uzlazno)";
        public const string DobavljacSilazno = "Dobavljač (silazno)";
    };
}
