/*
 * Names four audio groups, Master, Music, SFX and Voice, numbered 0 to 3.
 */
namespace Shared.Audio
{
    public enum AudioGroup
    {
        Master,
        Music,
        SFX,
        Voice
    }
}
