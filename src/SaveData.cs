using System;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

/// <summary>
/// A collection of leaderboards
/// </summary>
public sealed class SaveData : SlotTable
{
	/// <summary>
	/// One table per board id. The id byte in packet records indexes this array.
	/// </summary>
	private SaveSlotCache[] leaderboards;
	/// <summary>
	/// Set only when a received entry was actually stored, and SaveToStorage writes only then.
	/// </summary>
	private bool dirty;

	int currentLeaderboardTask;
	int currentLeaderboardEntryOffset;

	private readonly object sync = new object();
	
	public SaveData(int boards, int count)
	{
		leaderboards = new SaveSlotCache[boards];
		for (int i = 0; i < boards; ++i)
		{
			leaderboards[i] = new SaveSlotCache(count);
		}
	}
	
	public SaveData(BinaryReader reader)
	{
		// Layout is the board count, then each board as SaveSlotCache.Save wrote it, mirroring
		// Save.
		int count = reader.ReadInt32();
		leaderboards = new SaveSlotCache[count];
		for (int i = 0; i < count; ++i)
		{
			leaderboards[i] = new SaveSlotCache(reader);
		}
	}

	public bool Contains(int id, string gamertag)
	{
		return leaderboards[id].Contains(gamertag);
	}

	public void CopyPage(int id, int page, PresenceInfo[] dst)
	{
		leaderboards[id].CopyPage(page, dst);
	}

	public void CopyFriendPage(int id, int page, PresenceInfo[] dst, SignedInGamer player)
	{
		leaderboards[id].CopyFriendPage(page, dst, player);
	}

	public int FillPageByName(int id, PresenceInfo[] dst, string gamertag)
	{
		return leaderboards[id].FillPageByName(dst, gamertag);
	}
	
	public int FillFriendPage(int id, PresenceInfo[] dst, SignedInGamer player)
	{
		return leaderboards[id].FillFriendPage(dst, player);
	}

	public void Save(BinaryWriter writer)
	{
		lock (sync)
		{
			writer.Write(leaderboards.Length);
			foreach (SaveSlotCache l in leaderboards)
			{
				l.Save(writer);
			}
		}
	}

	public void StoreEntry(int id, PresenceInfo candidate, SessionManager manager)
	{
		lock (sync)
		{
			// OnEntryStored runs only when the entry was stored and a manager was given.
			if (leaderboards[id].StoreEntry(candidate) && manager != null)
			{
				manager.OnEntryStored();
			}
		}
	}

	public int GetFormatVersion()
	{
		return 1;
	}

	public int GetSlotCount()
	{
		return leaderboards.Length;
	}

	public int GetEntryCount(int id)
	{
		return leaderboards[id].GetCount();
	}

	public int GetFriendEntryCount(int id, SignedInGamer player)
	{
		return leaderboards[id].GetFriendCount(player);
	}

	public void CollectLeaderboards()
	{
		// Received entries not yet saved are written first. Every entry is marked fresh so the next
		// WriteNextPacket pass sends the whole of every board.
		SaveToStorage();
		lock (sync)
		{
			foreach (SaveSlotCache d in this.leaderboards)
			{
				d.MarkAllDirty();
			}
		}
	}

	public void SaveToStorage()
	{
		if(dirty)
		{
			using (IsolatedStorageFile file = GameHost.OpenStorage(true))
			{
				// FileMode.Create truncates any existing save before writing.
				using (IsolatedStorageFileStream stream = file.OpenFile(SaveSlotScreen.SaveFileName, FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						this.Save(writer);
					}
				}
			}
			dirty = false;
		}
	}
	
	public void ResetWriteCursor(int entriesPerRequest)
	{
		// Restarts sending at entry 0 of board 0. This is needed before each pass, because a
		// finished pass leaves the task index past the last board.
		currentLeaderboardTask = 0;
		currentLeaderboardEntryOffset = 0;
	}

	/// <summary>
	/// Read one packet record
	/// </summary>
	/// <param name="reader">Packet reader</param>
	/// <returns>True when the end marker was read</returns>
	public bool ReceivePacket(PacketReader reader)
	{
		// Marker 0 is an entry record followed by a board id byte, and marker 85 ends the stream.
		// Any other marker returns false with nothing more read.
		byte marker = reader.ReadByte();
		switch (marker)
		{
			case 0:
				int id = reader.ReadByte();
				if (id >= 0 && id < leaderboards.Length)
				{
					lock (sync)
					{
						dirty |= leaderboards[id].ReadAndStore(reader);
					}
				}
				break;
			case 85:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Write the next fresh entry into a packet, or the end marker when all boards are done
	/// </summary>
	/// <param name="writer">Packet writer</param>
	/// <returns>True when the end marker was written</returns>
	public bool WriteNextPacket(PacketWriter writer)
	{
		while (true)
		{
			SaveSlotCache board = leaderboards[currentLeaderboardTask];
			// Resumes inside the current board. A -1 moves on to the next board from entry 0. With
			// 3 boards, board 2 returning -1 makes the task 3 and the end marker is written.
			currentLeaderboardEntryOffset = board.WritePacketChunk(writer, currentLeaderboardTask, currentLeaderboardEntryOffset);
			if (currentLeaderboardEntryOffset > -1)
			{
				return false;
			}
			currentLeaderboardTask++;
			if (currentLeaderboardTask >= leaderboards.Length)
			{
				break;
			}
			currentLeaderboardEntryOffset = 0;
		}
		writer.Write((byte)85);
		return true;
	}
}
