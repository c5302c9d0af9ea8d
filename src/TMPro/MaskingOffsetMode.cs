/*
 * Chooses whether masking offsets count as percentage (0) or pixels (1).
 */
namespace TMPro
{
    public enum MaskingOffsetMode
    {
        Percentage = 0,
        Pixel = 1
    }
}
