/*
 * Three values numbered 0 to 2: Minus, MinusUpozorenje and BezMinusa.
 */
namespace ZALVERO.Shared.Constants
{
    public enum TipBlagajne
    {
        Minus = 0,
        MinusUpozorenje = 1,
        BezMinusa = 2
    }
}
