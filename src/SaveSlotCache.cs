using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

/// <summary>
/// Leaderboard dataset (leaderboards are two dimensional tables where X is defined by a sort column and Y is defined by a rank column)
/// </summary>
public sealed class SaveSlotCache
{
	/// <summary>
	/// Guards entries, friends and entryLookup. Copy and UpdateFriends take no lock themselves and
	/// are only called with it held. ReadAndStore re-enters it through StoreEntry, which a Monitor
	/// lock allows.
	/// </summary>
	private readonly object sync = new object();

	/// <summary>
	/// Capacity of the table. AddEntry trims the list back to this many entries after an insert.
	/// </summary>
	private int capacity;
	private List<PresenceInfo> entries;
	private List<PresenceInfo> friends;
	/// <summary>
	/// Maps a gamertag to its entry so StoreEntry can find an earlier score without a scan.
	/// AddEntry and the loading constructor keep it in step with entries.
	/// </summary>
	private Dictionary<string, PresenceInfo> entryLookup;

	/// <summary>
	/// Create a new leaderboard
	/// </summary>
	/// <param name="count">Leaderboard record count</param>
	public SaveSlotCache(int count)
	{
		this.capacity = count;
		this.entries = new List<PresenceInfo>();
		this.friends = new List<PresenceInfo>();
		this.entryLookup = new Dictionary<string,PresenceInfo>();
	}
	
	/// <summary>
	/// Create a leaderboard by reading it serialized from a stream
	/// </summary>
	public SaveSlotCache(BinaryReader reader) : this(reader.ReadInt32())
	{
		// Entries are kept in their saved order, with no re-sort and no capacity check, so Save
		// must have written them sorted. Unpopulated entries are dropped.
		int read = reader.ReadInt32();
		for (int i = 0; i < read; i++)
		{
			PresenceInfo e = new PresenceInfo(reader, true);
			if (e.Populated())
			{
				this.entryLookup[e.GetGamertag()] = e;
				this.entries.Add(e);
			}
		}
	}

	/// <summary>
	/// Check if the user has an existing leaderboard entry
	/// </summary>
	/// <param name="gamertag">The Gamertag to check</param>
	/// <returns>True if the user has a recorded score</returns>
	public bool Contains(string gamertag)
	{
		lock (sync)
		{
			for (int i = 0; i < entries.Count; ++i)
			{
				if (entries[i].GetGamertag() == gamertag)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Get the number of records in the leaderboard
	/// </summary>
	/// <returns>Number of records in the local database</returns>
	public int GetCount()
	{
		lock (sync)
		{
			return entries.Count;
		}
	}

	/// <summary>
	/// Get the number of friends in the local leaderboard dataset
	/// </summary>
	/// <param name="player">SignedInGamer</param>
	/// <returns>Friend count</returns>
	public int GetFriendCount(SignedInGamer player)
	{
		lock (sync)
		{
			// No rank update is needed when only the count is wanted.
			UpdateFriends(player, false);
			return friends.Count;
		}
	}

	/// <summary>
	/// Get a subset of the leaderboard
	/// </summary>
	/// <param name="page">Page to read, where the start entry is page number multiplied by length of buffer given</param>
	/// <param name="dst">An array of leaderboard entries to fill, unfilled entries will be null</param>
	public void CopyPage(int page, PresenceInfo[] dst)
	{
		lock (sync)
		{
			Copy(entries, true, page, dst);
		}
	}

	/// <summary>
	/// Get a subset of the leaderboard, populated only with friends of the signed in gamer
	/// </summary>
	/// <param name="page">Page to read, where the start entry is page number multiplied by length of buffer given</param>
	/// <param name="dst">An array of leaderboard entries to fill, unfilled entries will be null</param>
	/// <param name="player">SignedInGamer</param>
	public void CopyFriendPage(int page, PresenceInfo[] dst, SignedInGamer player)
	{
		lock (sync)
		{
			UpdateFriends(player, true);
			Copy(friends, false, page, dst);
		}
	}

	/// <summary>
	/// Get a subset of the leaderboard around a gamertag
	/// </summary>
	/// <param name="dst">An array of leaderboard entries to fill, unfilled entries will be null</param>
	/// <param name="gamertag">The gamertag to centre the leaderboard around</param>
	/// <returns>Page of the dst array in relation to the leaderboard as a whole</returns>
	public int FillPageByName(PresenceInfo[] dst, string gamertag)
	{
		lock (sync)
		{
			int exact = 0;
			// A gamertag that is not found leaves exact at 0, so the first page is returned. For
			// example, index 23 with a 10-slot dst gives page 2, which holds ranks 21 to 30.
			for (int select = 0; select < entries.Count; ++
				select)
			{
				if (entries[select].GetGamertag() == gamertag)
				{
					exact = select;
					break;
				}
			}
			
			// A zero-length dst throws DivideByZeroException here.
			int start = exact / dst.Length;

			Copy(entries, true, start, dst);

			return start;
		}
	}

	/// <summary>
	/// Get a subset of the leaderboard around the signed in gamer, populated only with friends of the signed in gamer
	/// </summary>
	/// <param name="dst">An array of leaderboard entries to fill, unfilled entries will be null</param>
	/// <param name="player">SignedInGamer to centre the leaderboard around</param>
	/// <returns>Page of the dst array in relation to the friends list as a whole</returns>
	public int FillFriendPage(PresenceInfo[] dst, SignedInGamer player)
	{
		lock (sync)
		{
			UpdateFriends(player, true);

			int exact = 0;
			for (int select = 0; select < friends.Count; ++select)
			{
				if (friends[select].GetGamertag() == player.Gamertag)
				{
					exact = select;
					break;
				}
			}

			int start = exact / dst.Length;
			
			Copy(friends, false, start, dst);

			return start;
		}
	}

	/// <summary>
	/// Copy a bunch of entries from the database into the given vanilla array
	/// </summary>
	/// <param name="src">Source of the entries</param>
	/// <param name="update">Update rank values during copy</param>
	/// <param name="page">Page to read, where the start entry is page number multiplied by length of buffer given</param>
	/// <param name="dst">An array of leaderboard entries to fill, unfilled entries will be null</param>
	private void Copy(List<PresenceInfo> src, bool update, int page, PresenceInfo[] dst)
	{
		// Page 2 with a 10-slot dst reads source indices 20 to 29. Slots past the end are nulled,
		// and a negative page gives all nulls.
		int select = page * dst.Length;
		for (int i = 0; i < dst.Length; ++i)
		{
			if (select >= 0 && select < src.Count)
			{
				dst[i] = src[select];
				if (update)
				{
					// Rank is the 1-based position in the full table. The friend copy skips this
					// because UpdateFriends has already given friends their full-table rank.
					dst[i].SetRank(select + 1);
				}
			}
			else
			{
				dst[i] = null;
			}
			select++;
		}
	}

	/// <summary>
	/// Update the local list of friends for the signed in gamer, optionally updating their ranks
	/// </summary>
	/// <param name="player">SignedInGamer</param>
	/// <param name="update">Update friend's local ranks if available</param>
	private void UpdateFriends(SignedInGamer player, bool update)
	{
		// The friend list is rebuilt on every call and keeps table order, so friend pages are
		// sorted too. The signed-in player is included alongside the friends.
		string local = player.Gamertag;
		FriendCollection player_friends = player.GetFriends();
		friends.Clear();
		
		for (int i = 0; i < entries.Count; ++i)
		{
			PresenceInfo entry = entries[i];
			if (entry.GetGamertag() == local)
			{
				friends.Add(entry);
				if (update)
				{
					entry.SetRank(i + 1);
				}
			}
			else
			{
				for(int j=0; j<player_friends.Count;j++)
				{
					FriendGamer friend = player_friends[j];
					if (entry.GetGamertag() == friend.Gamertag)
					{
						friends.Add(entry);
						// Both paths stop at the first matching friend, so an entry is added at
						// most once.
						if (!update)
						{
							break;
						}

						entry.SetRank(i + 1);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Serialize the leaderboards to a stream
	/// </summary>
	/// <param name="writer">Binary writer</param>
	public void Save(BinaryWriter writer)
	{
		lock (sync)
		{
			writer.Write(capacity);
			writer.Write(entries.Count);
			foreach (PresenceInfo e in entries)
			{
				e.Serialize(writer);
			}
		}
	}
	
	/// <summary>
	/// Try to add an entry into the local database
	/// </summary>
	/// <param name="candidate">New putative entry</param>
	/// <returns>True if the entry was added, false if it already exists or can't be added</returns>
	public bool StoreEntry(PresenceInfo candidate)
	{
		// Unpopulated candidates are rejected before the lock is taken.
		if (!candidate.Populated())
		{
			return false;
		}

		lock (sync)
		{
			string gamertag = candidate.GetGamertag();
			if (entryLookup.ContainsKey(gamertag))
			{
				PresenceInfo existing = entryLookup[gamertag];
				// A negative result keeps the existing entry. Zero copies the score onto the existing
				// entry and reports no change. A positive result replaces the existing entry.
				int result = candidate.Compare(existing);
				
				// Existing, better
				if (result < 0)
				{
					return false;
				}
				// Equal
				if (result == 0)
				{						
					existing.SetScore(candidate.GetScore());
					return false;
				}

				// Better, replace
				entries.Remove(existing);
				AddEntry(candidate);
				return true;
			}

			return AddEntry(candidate);
		}
	}

	/// <summary>
	/// Insert the entry into the sorted local leaderboard if it fits
	/// </summary>
	/// <param name="candidate">Candidate entry</param>
	/// <returns>True if added, false if not</returns>
	private bool AddEntry(PresenceInfo candidate)
	{
		for (int i = 0; i < entries.Count; ++i)
		{
			// The candidate goes before the first entry it ties or beats, so a new tie ranks above
			// older entries. With capacity 10 and a full list, inserting at 3 makes 11 entries, and
			// the one pushed to index 10 is dropped and unmapped.
			if (candidate.Compare(entries[i]) >= 0)
			{
				entries.Insert(i, candidate);
				entryLookup[candidate.GetGamertag()] = candidate;
				if (entries.Count > capacity)
				{
					PresenceInfo r = entries[capacity];
					entries.RemoveAt(capacity);
					entryLookup.Remove(r.GetGamertag());
				}
				return true;
			}
		}
		// A candidate worse than every entry is appended only while there is room.
		if (entries.Count < capacity)
		{
			entries.Add(candidate);
			entryLookup[candidate.GetGamertag()] = candidate;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Mark all entries as fresh content
	/// </summary>
	public void MarkAllDirty()
	{
		lock (sync)
		{
			foreach(PresenceInfo entry in entries)
			{
				entry.SetFresh(true);
			}
		}
	}

	/// <summary>
	/// Write the next fresh entry from the given position into a packet
	/// </summary>
	/// <param name="writer">Packet writer</param>
	/// <param name="boardId">Board id written before the entry</param>
	/// <param name="i">Position to start searching from</param>
	/// <returns>Position after the written entry, or -1 if nothing was left to write</returns>
	public int WritePacketChunk(PacketWriter writer, int boardId, int i)
	{
		lock (sync)
		{
			// Entries that are not fresh are skipped, with a 1 ms sleep for each while the lock is
			// held.
			while (i < entries.Count)
			{
				if (entries[i].IsFreshContent())
				{
					// Record layout is a 0 marker, a board id byte, then the entry, which
					// SaveData.ReceivePacket case 0 reads back. Board ids above 255 wrap in the
					// cast.
					writer.Write((byte)0);
					writer.Write((byte)boardId);

					entries[i].Serialize(writer);

					// The fresh flag is not cleared here. Each entry goes out once per pass only
					// because the caller resumes from this returned position.
					return i + 1;
				}
				i++;
				Thread.Sleep(1);
			}
		}
		// -1 tells the caller this board has nothing more to send.
		return -1;
	}

	/// <summary>
	/// Read an entry from a packet and try to add it
	/// </summary>
	/// <param name="reader">Packet reader</param>
	/// <returns>True if the entry was added</returns>
	public bool ReadAndStore(PacketReader reader)
	{
		lock (sync)
		{
			// Packet entries are read with false, whereas stored entries are read with true.
			return StoreEntry(new PresenceInfo(reader, false));
		}
	}
}
