/// <summary>
/// Shared string constants.
/// </summary>
internal static class Constants
{
    /// <summary>
    /// Friend filter used when the high score message names none.
    /// </summary>
    public const string GAMERSCORE_REQUEST_KEY = "";
}
