using System.IO;

/// <summary>
/// One leaderboard entry, a gamertag and a score
/// </summary>
public sealed class PresenceInfo
{
	private string gamertag;
	private int score;
	/// <summary>
	/// 1-based position in the full table, set when the entry is copied out for display.
	/// </summary>
	private int rank;
	/// <summary>
	/// Fresh entries are the ones the next packet pass sends.
	/// </summary>
	private bool fresh;

	/// <summary>
	/// Create a new entry, fresh so that it is sent
	/// </summary>
	public PresenceInfo(string gamertag, int score)
	{
		this.gamertag = gamertag;
		this.score = score;
		this.fresh = true;
	}

	/// <summary>
	/// Read an entry as Serialize wrote it
	/// </summary>
	/// <param name="stored">True when read from the save file, false when received in a packet (fresh)</param>
	public PresenceInfo(BinaryReader reader, bool stored)
	{
		this.gamertag = reader.ReadString();
		this.score = reader.ReadInt32();
		this.fresh = !stored;
	}

	public string GetGamertag()
	{
		return gamertag;
	}

	public int GetScore()
	{
		return score;
	}

	public void SetScore(int value)
	{
		score = value;
	}

	public void SetRank(int value)
	{
		rank = value;
	}

	/// <summary>
	/// An entry without a gamertag holds nothing
	/// </summary>
	public bool Populated()
	{
		return !string.IsNullOrEmpty(gamertag);
	}

	/// <summary>
	/// Compare with another entry
	/// </summary>
	/// <returns>Positive when this entry ranks first (higher score), 0 for equal scores, negative otherwise</returns>
	public int Compare(PresenceInfo other)
	{
		return score.CompareTo(other.score);
	}

	public bool IsFreshContent()
	{
		return fresh;
	}

	public void SetFresh(bool value)
	{
		fresh = value;
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(gamertag);
		writer.Write(score);
	}
}
