/*
 * Lists texture mapping modes; MatchAspect has no explicit value, so it becomes 3.
 */
namespace TMPro
{
    public enum TextureMappingOptions
    {
        Character = 0,
        Line = 1, 
        Paragraph = 2,
        MatchAspect
    }
}
