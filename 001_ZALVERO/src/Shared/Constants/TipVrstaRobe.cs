/*
 * Five kinds numbered 0 to 4, running from Roba through Objekt.
 */
namespace ZALVERO.Shared.Constants
{
    public enum TipVrstaRobe
    {
        Roba = 0,
        Proizvod = 1,
        Usluga = 2,
        Vozilo = 3,
        Objekt = 4
    }
}
