/*
 * Flags enum in which Circle is 0, so a HasFlag test for Circle is true for every value; Sparkles
 * and Trail are single bits.
 */
namespace PearlsPeril.GameScenes {

    using System;

    [Flags]
    public enum HOHintEffect {
        Circle = 0,
        Sparkles = 1,
        Trail = 2
    }
}
