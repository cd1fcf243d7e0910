using System.IO;

/// <summary>
/// SKELETON (contract): one leaderboard entry, a gamertag and a score.
/// </summary>
public sealed class PresenceInfo
{
	public PresenceInfo(string gamertag, int score) { throw null; }
	public PresenceInfo(BinaryReader reader, bool stored) { throw null; }
}
