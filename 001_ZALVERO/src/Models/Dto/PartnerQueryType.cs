/*
 * Two partner query kinds, with OIB as 0 and Naziv as 1 by default numbering.
 */
namespace ZALVERO.Models.Dto
{
    public enum PartnerQueryType
    {
        OIB,
        Naziv
    }
}
