/*
 * Request kinds with explicit numeric codes. The sequence has gaps, with no 2, 3 or 5, and it
 * jumps to 99 for Test, so the values cannot be treated as contiguous indices.
 */
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public enum TypeOfZahtjev
    {
        /// <summary>
        /// Default is 0, which is the value an uninitialised field of this type holds.
        /// </summary>
        Default = 0,
        DohvatZaliheRobe = 1,
        /// <summary>
        /// Because codes are explicit, reordering or inserting members leaves existing values
        /// unchanged.
        /// </summary>
        UcitajDokument = 4,
        DohvatIdRobe = 6,
        Echo = 7,
        DohvatStanjaKonta = 8,
        DohvatIOS = 9,
        PosaljiPOS = 10,
        DohvatiSkladista = 11,
        DohvatiNalogeZaSlaganje = 12,
        ProvjeriPravaPristupa = 13,
        PreuzmiNalogeZaSlaganjeIDohvatiStavke = 14,
        OslobodiNalogeZaSlaganje = 15,
        UcitajNalogeZaSlaganjeZaKorisnika = 16,
        SpremiSlozeneKolicineNalogaZaSlaganje = 17,
        ImportPartnera = 18,
        ImportOsoba = 19,
        ImportRoba = 20,
        DohvatIOSPartnera = 21,
        DohvatInfoRobe = 22,
        ProvjeraWandPostavki = 23,
        ProvjeriSerijskeLotove = 24,
        DohvatInfoRobaPos = 25,
        DohvatListeKonta = 26,
        DohvatPRP = 27,
        PreuzmiPRPIDohvatiStavke = 28,
        OslobodiPRP = 29,
        UcitajMojePRP = 30,
        AzurirajPRP = 31,
        PretragaPartnera = 32,
        POVRAT_PosaljiISpremi = 33,
        POS_Promet = 34,
        Test = 99
    }
}
