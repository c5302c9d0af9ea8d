/*
 * Lists music track file names as string constants, each value being the field name with .mp3
 * added, so a caller gets the exact file text from the field. The class holds only constants, with
 * no state or methods.
 */
namespace Shared.Audio
{
    public static class MusicKeys
    {
        public const string calm1 = "calm1.mp3";
        public const string calm2 = "calm2.mp3";
        public const string calm3 = "calm3.mp3";
        public const string calm4 = "calm4.mp3";
        /// <summary>
        /// The energetic set has tracks 1, 3 and 3a but no energetic2; 3a is its own file, not a
        /// variant picked from energetic3.
        /// </summary>
        public const string energetic1 = "energetic1.mp3";
        public const string energetic3 = "energetic3.mp3";
        public const string energetic3a = "energetic3a.mp3";
        public const string epic_cinematic_intro = "epic_cinematic_intro.mp3";
        public const string france1 = "france1.mp3";
        public const string france2 = "france2.mp3";
        public const string island1 = "island1.mp3";
        public const string jazz1 = "jazz1.mp3";
        public const string joyful1 = "joyful1.mp3";
        public const string joyful2 = "joyful2.mp3";
        public const string mysterious1 = "mysterious1.mp3";
        public const string mysterious2 = "mysterious2.mp3";
        public const string mysterious3 = "mysterious3.mp3";
        public const string mysterious4 = "mysterious4.mp3";
        public const string paradise1 = "paradise1.mp3";
        public const string paradise2 = "paradise2.mp3";
        public const string romantic1 = "romantic1.mp3";
        public const string salon_ingame = "salon_ingame.mp3";
        /// <summary>
        /// silence has its own file name and is chosen like any other track, as a regular entry
        /// rather than a special value.
        /// </summary>
        public const string silence = "silence.mp3";
        public const string sinister1 = "sinister1.mp3";
        public const string sinister2 = "sinister2.mp3";
        public const string sophisticated1 = "sophisticated1.mp3";
        public const string sophisticated2 = "sophisticated2.mp3";
        public const string sophisticated3 = "sophisticated3.mp3";
        public const string spiritual1 = "spiritual1.mp3";
        public const string tribal1 = "tribal1.mp3";
    }
}
