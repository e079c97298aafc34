/*
 * Usage kinds with fixed codes, Narudzba 54 and Inventura 55, set explicitly rather than by
 * default numbering.
 */
namespace ZALVERO.Models.Dto
{
    public enum UpotrebaType
    {
        Narudzba = 54,
        Inventura = 55,
    }
}
