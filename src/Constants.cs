/// <summary>
/// SKELETON (contract).
/// </summary>
internal static class Constants
{
    public const string LABEL_VALUE_SEP = null;
    public const string GAMERSCORE_REQUEST_KEY = null;
}
