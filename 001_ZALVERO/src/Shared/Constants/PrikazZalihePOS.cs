/*
 * Two POS display options, with Zaliha as 0 and Raspoloziva as 1.
 */
namespace ZALVERO.Shared.Constants
{
    public enum PrikazZalihePOS
    {
        Zaliha = 0,
        Raspoloziva = 1
    }
}
