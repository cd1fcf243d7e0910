/// <summary>
/// SKELETON (contract): file names, prefixes, separators and messages.
/// </summary>
internal static class Resources
{
}
