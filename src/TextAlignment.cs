/// <summary>
/// Horizontal alignment of the lines drawn by TextExtensions.DrawWrappedString.
/// </summary>
public enum TextAlignment
{
    Left,
    Center,
    Right,
}
