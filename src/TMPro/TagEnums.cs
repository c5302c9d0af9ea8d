using System;


namespace TMPro
{
    /// <summary>
    /// Types of the rich text tag.
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// The values are 0, 1, 2 and 4, so keep them distinct in case they are combined as bit
        /// flags.
        /// </summary>
        None = 0,
        NumericalValue = 1,
        StringValue = 2,
        ColorValue = 4
    }


    /// <summary>
    /// Enum used to determine the units of a numerical value.
    /// </summary>
    public enum TagUnits
    {
        /// <summary>
        /// Unit of a numeric tag value, such as a size given in pixels, font units or percent.
        /// </summary>
        Pixels = 0,
        FontUnits = 1,
        Percentage = 2
    }
    
    
    public enum TextRenderFlags
    {
        /// <summary>
        /// The values are 0 and 0xFF, meaning all bits off or all on.
        /// </summary>
        DontRender = 0x0,
        Render = 0xFF
    }
}
