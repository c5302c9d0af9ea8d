/*
 * Lists the three theme targets: UI, iso and image.
 */
namespace PearlsPeril.Theme
{
    public enum ThemeType
    {
        UI,
        ISO,
        IMAGE
    }
}
