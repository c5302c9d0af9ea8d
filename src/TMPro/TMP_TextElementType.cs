namespace TMPro
{
    /// <summary>
    /// Character Type
    /// </summary>
    public enum TMP_TextElementType
    {
        /// <summary>
        /// Says whether a text element is a glyph or an inline sprite.
        /// </summary>
        Character,
        Sprite
    }
}
