/*
 * Two scan kinds, Full and Partial, implicitly numbered 0 and 1.
 */
namespace ZALVERO.Shared.Utils
{
    public enum ScanType
    {
        Full,
        Partial
    }
}
