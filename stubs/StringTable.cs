using System.Globalization;

/// <summary>
/// Stand-in for the game's hidden string table, whose data is not part of the sources. It decodes
/// nothing: every key reads back as its own digits, so content loaded under a hidden name lives
/// under that number and menus show numbers.
/// </summary>
internal static class StringTable
{
    public static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
