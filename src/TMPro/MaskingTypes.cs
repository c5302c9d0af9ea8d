using System;

namespace TMPro
{
    /// <summary>
    /// Enum containing various masking types.
    /// </summary>
    public enum MaskingTypes
    {
        /// <summary>
        /// Number values match the shader masking modes, so keep them fixed.
        /// </summary>
        MaskOff = 0,
        MaskHard = 1,
        MaskSoft = 2
    }
}
