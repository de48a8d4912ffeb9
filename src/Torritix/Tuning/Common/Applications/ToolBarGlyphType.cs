namespace Torritix.Tuning.Common.Applications
{
    /// <summary>
    /// The glyph a toolbar or menu button shows.
    /// </summary>
    public enum ToolBarGlyphType
    {
        Gray
    }
}
