/*
 * Checks the saved leaderboards against the one running game: ordering and capacity, friend ranks,
 * packet exchange, the session's pass cycle, score submission, the banner, sign-in conflicts and
 * the scores screen, plus a hash compared with MD5. Get and Set reach the private static state of
 * SaveSlotScreen and SessionManager. Each test starts on a fresh current save. Dispose signs out
 * every controller, pops leftover dialogs, waits for the session and puts the captured save and
 * session fields back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;
using static GameFixture;
using State = SessionManager.SessionState;
using Slots = SaveSlotScreen;

[Collection("game")]
public sealed class LeaderboardTests : IDisposable
{
	static readonly string[] kept = { "gamer", "save", "pending" };
	static SessionManager Session => Slots.GetSession();
	static void Use(SaveData save) => Set(null, "currentSave", save, typeof(Slots));
	readonly GameFixture fixture;
	void Wait(Func<bool> busy) { for (int i = 0; i < 200 && busy(); i++) fixture.Frames(1); }
	/// <summary>
	/// Field initializers run before the constructor body, so the game's own save and session
	/// fields are captured before Use swaps in the test save.
	/// </summary>
	readonly SaveData game = Slots.GetCurrentSave();
	readonly object[] saved = kept.Select(f => Get(Session, f)).ToArray();

	public LeaderboardTests(GameFixture fixture)
	{
		this.fixture = fixture;
		Use(new SaveData(ScoreEntry.FirstSlots.Length, 50000));
	}

	public void Dispose()
	{
		for (int p = 0; p < 4; p++) SignedInGamer.SignOut((PlayerIndex)p);
		Guide.IsTrialMode = true;
		while (fixture.Top() is SaveSlotScreen || fixture.Top() is ConfirmDialog) fixture.Screens().RemoveScreen(fixture.Top());
		// Session.Update keeps reading its save while Saving or Loading, so any pass is let finish
		// before the game's save is restored.
		Wait(() => Session.GetState() != State.Idle);
		Use(game);
		for (int i = 0; i < 3; i++) Set(Session, kept[i], saved[i]);
	}

	SaveData Reload(SaveData written)
	{
		SessionManager session = Session;
		Use(written);
		Slots.SaveToStorage();
		Use(null);
		Slots.Initialize(fixture.Game);
		// Initialize leaves a new session in Components and in the static field. That session is
		// removed and the earlier one is put back. Handlers for each SignedInGamer event, found by
		// the name On plus the event name, are detached.
		fixture.Game.Components.Remove(Session);
		Set(null, "session", session, typeof(Slots));
		foreach (EventInfo e in typeof(SignedInGamer).GetEvents()) e.RemoveEventHandler(null, typeof(Slots).GetMethod("On" + e.Name, Hidden).CreateDelegate(e.EventHandlerType));
		return Slots.GetCurrentSave();
	}

	/// <summary>
	/// Runs a test that writes the game's save file, then puts the file back as it was.
	/// </summary>
	void KeepingTheSaveFile(Action test)
	{
		bool existed;
		// Whether the file existed is read before the test, so finally either rewrites it from the
		// game's save or deletes the one the test created.
		using (var storage = GameHost.OpenStorage(false)) existed = storage.FileExists(Slots.SaveFileName);
		try
		{
			test();
		}
		finally
		{
			Use(game);
			if (existed) Slots.SaveToStorage();
			else using (var storage = GameHost.OpenStorage(false)) storage.DeleteFile(Slots.SaveFileName);
		}
	}

	[Fact]
	public void SavedBoardsLoadBackAndAWrongBoardCountIsReplaced()
	{
		KeepingTheSaveFile(() =>
		{
			SaveData full = new(ScoreEntry.FirstSlots.Length, 50000);
			// k * 7 % 25 visits 0 to 24 once each because 7 and 25 share no factor, so gamers G0
			// to G24 each score their own number, stored out of order.
			for (int k = 0; k < 25; k++) full.StoreEntry(5, new("G" + k * 7 % 25, k * 7 % 25), null);
			PresenceInfo[] page = new PresenceInfo[10];
			// Ten rows per page make page 2 ranks 21 to 30. With 25 scores running 24 down to 0,
			// only ranks 21 to 25 exist, holding G4 down to G0.
			Reload(full).CopyPage(5, 2, page);
			Assert.Equal("G4,G3,G2,G1,G0", string.Join(",", page.Take(5).Select(p => p.GetGamertag())));
			Assert.Equal(21, Rank(page[0]));
			Assert.Equal(ScoreEntry.FirstSlots.Length, Reload(new SaveData(3, 10)).GetSlotCount());
		});
	}

	[Fact]
	public void ClearedLevelSubmitsScoreOfOnlineGamer()
	{
		ScoreEntry entry = ScoreEntry.FirstSlots[7];
		Grid[] targets = entry.Stage.Targets.ToArray();
		int score = entry.Stage.GetScore(), best = entry.GetScore();
		string label = entry.GetLabel();
		GamerPresenceMode mode = GameHost.presenceMode;
		SignedInGamer gamer = SignedInGamer.SignIn(PlayerIndex.One, "Winner"), trial = SignedInGamer.SignIn(PlayerIndex.Two, "Trial");
		try
		{
			entry.Stage.Targets.Clear();
			Set(entry.Stage, "score", best + 4321);
			Guide.IsTrialMode = false;
			new ResultsScreen(entry, PlayerIndex.One, null, fixture.Screens());
			Assert.Equal(best + 4321, Slots.GetGamerScore(7, gamer));
			// The full-version gamer's new best lands on board 7. The same result under trial mode
			// is not submitted, so the second gamer reads -1 there.
			Guide.IsTrialMode = true;
			new ResultsScreen(entry, PlayerIndex.Two, null, fixture.Screens());
			Assert.Equal(-1, Slots.GetGamerScore(7, trial));
		}
		finally
		{
			entry.Stage.Targets.AddRange(targets);
			Set(entry.Stage, "score", score);
			Set(entry, "score", best);
			Set(entry, "label", label);
			((int[])Get(null, "completedCounts", typeof(ScoreEntry)))[0] = -1;
			ScoreEntry.Save(ButtonCode.A);
			GameHost.presenceMode = mode;
		}
	}

	[Fact]
	public void SessionSavesLoadsIdlesAndStoredEntryRestarts()
	{
		SessionManager manager = new(2, fixture.Game);
		SaveData save = new(2, 10);
		save.StoreEntry(0, new("A", 3), null);
		save.StoreEntry(1, new("B", 4), null);
		manager.SetGamer(SignedInGamer.SignIn(PlayerIndex.Three, "Sam"), save);
		string seen = "";
		// The state is read before each of eight updates. The third WriteNextPacket returns true,
		// giving three S. The third looped packet makes ReceivePacket return true, which saves and
		// goes Idle after three L.
		for (int i = 0; i < 8; i++, manager.Update(null)) seen += manager.GetState().ToString()[0];
		Assert.Equal("SSSLLLII", seen);
		// With the manager passed in, storing marks a pass pending. The next Idle update starts
		// it, and one update later it is still sending.
		save.StoreEntry(0, new("C", 9), manager);
		for (int i = 0; i < 2; i++) manager.Update(null);
		Assert.Equal(State.Saving, manager.GetState());
	}

	[Fact]
	public void HighScoreBannerNamesTheGamerAndTheScore()
	{
		SignedInGamer.SignIn(PlayerIndex.One, "Ace");
		Slots.GetCurrentSave().StoreEntry(4, new("Ace", 321), null);
		string Banner(int slot) => ((TextBillboard)Get(new MenuScreen(fixture.Screens(), PlayerIndex.One, slot, null), "m_Banner")).GetText();
		Assert.Equal(string.Format((string)Get(null, "s_EmailFriendsHighScoreMessage", typeof(MenuScreen)), "Ace", 321), Banner(4));
		Assert.StartsWith("Ace", Banner(-1));
	}

	[Fact]
	public void SignInConflictConfirmedMakesNewGamerActive()
	{
		SignedInGamer first = SignedInGamer.SignIn(PlayerIndex.One, "A"), second = SignedInGamer.SignIn(PlayerIndex.Two, "B");
		Slots.HandleGamerSignedIn(first);
		Slots.HandleGamerSignedIn(second);
		// A second sign-in while a gamer is active asks first. The first gamer stays active until
		// Enter confirms, and then the session starts a pass for the new gamer.
		ConfirmDialog dialog = Assert.IsType<ConfirmDialog>(fixture.Top());
		Assert.Same(first, Slots.GetActiveGamer());
		Wait(() => dialog.GetTransitionPosition() > 0);
		dialog.HandleInput(GameFixture.Press(Keys.Enter));
		Assert.Same(second, Slots.GetActiveGamer());
		Assert.Equal(State.Saving, Session.GetState());
	}

	[Fact]
	public void ScreenPagesShowsFriendsAndClosesOnSignOut()
	{
		SaveData save = Slots.GetCurrentSave();
		// Board 3 gets P10 to P29 at 1000 down to 810, then Ace 1005 on top, Fa 815 between P28
		// and P29, and Fb 1 last.
		for (int i = 0; i < 20; i++) save.StoreEntry(3, new("P" + (i + 10), 1000 - 10 * i), null);
		foreach (var (tag, score) in new[] { ("Ace", 1005), ("Fa", 815), ("Fb", 1) }) save.StoreEntry(3, new(tag, score), null);
		Slots.HandleGamerSignedIn(SignedInGamer.SignIn(PlayerIndex.One, "Ace", "Fa", "Fb"));
		// The constructor gave this test a fresh save, so board 4 has no entries and Up produces
		// no rows.
		SaveSlotScreen empty = new(4);
		fixture.Screens().AddScreen(empty, PlayerIndex.One);
		Wait(() => empty.GetTransitionPosition() > 0);
		empty.HandleInput(GameFixture.Press(Keys.Up)); // an empty board stays empty
		Assert.Empty(empty.GetMenuEntries());
		fixture.Screens().RemoveScreen(empty);
		SaveSlotScreen screen = new(3);
		fixture.Screens().AddScreen(screen, PlayerIndex.One);
		Wait(() => screen.GetTransitionPosition() > 0);
		void Shows(int count, int selected, int row, string tag)
		{
			Assert.Equal((count, selected), (screen.GetMenuEntries().Count, screen.GetSelectedIndex()));
			Assert.EndsWith(tag, screen.GetMenuEntries()[row].GetText());
		}
		InputState Pad(Buttons button) { InputState input = new(); input.GamePadStates[0] = new(Vector2.Zero, Vector2.Zero, 0, 0, button); return input; }
		Shows(10, 0, 0, "Ace");
		screen.SetSelectedIndex(9);
		screen.HandleInput(GameFixture.Press(Keys.Down));
		// Down from the last row of the first page (Ace, P10 to P18) moves to the next page, whose
		// first row is P19.
		Shows(10, 0, 0, "P19");
		screen.HandleInput(Pad(Buttons.RightShoulder));
		Shows(3, 0, 0, "Fa");
		screen.HandleInput(Pad(Buttons.RightShoulder));
		Shows(3, 0, 0, "Fa");
		screen.HandleInput(Pad(Buttons.LeftShoulder));
		Shows(10, 9, 9, "P28");
		screen.HandleInput(GameFixture.Press(Keys.Right));
		for (int i = 0; i < 3; i++) Shows(3, 2, i, new[] { "Ace", "Fa", "Fb" }[i]);
		SignedInGamer.SignOut(PlayerIndex.One);
		Wait(() => fixture.Top() == screen);
		Assert.NotSame(screen, fixture.Top());
	}

	static object Rank(PresenceInfo p) => Get(p, "rank");
	static string Tags(Action<PresenceInfo[]> copy)
	{
		PresenceInfo[] page = new PresenceInfo[10];
		copy(page);
		return string.Join(",", page.TakeWhile(p => p != null).Select(p => p.GetGamertag() + p.GetScore()));
	}

	/// <summary>
	/// Uses the same cursor reset and end-marker loops as SessionManager, without a session. Each
	/// packet gets a new reader on the shared stream, so reading resumes where the last packet
	/// ended.
	/// </summary>
	static void Send(SaveData from, SaveData to)
	{
		MemoryStream stream = new();
		PacketWriter writer = new(stream);
		from.CollectLeaderboards();
		from.ResetWriteCursor(1);
		while (!from.WriteNextPacket(writer)) { }
		stream.Position = 0;
		while (!to.ReceivePacket(new PacketReader(stream))) { }
	}

	[Fact]
	public void TwoSavesExchangeEntriesThroughPackets()
	{
		SaveData a = new(2, 3), b = new(2, 3);
		foreach (var (s, id, tag, score) in new[] { (a, 0, "A", 50), (a, 0, "B", 20), (a, 1, "C", 7), (b, 0, "B", 30), (b, 0, "D", 10), (b, 0, "E", 5) })
			s.StoreEntry(id, new(tag, score), null);
		KeepingTheSaveFile(() =>
		{
			Send(a, b);
			Send(b, a); // b's next pass first saves what it received
			foreach (SaveData s in new[] { a, b })
			{
				// Board 0 holds three entries, so the merge keeps A50, B's better 30 and D10, and
				// drops E5. Board 1 only ever had C7.
				Assert.Equal("A50,B30,D10", Tags(page => s.CopyPage(0, 0, page)));
				Assert.Equal("C7", Tags(page => s.CopyPage(1, 0, page)));
			}
			using var file = GameHost.OpenStorage(false);
			using BinaryReader reader = new(file.OpenFile(Slots.SaveFileName, FileMode.Open));
			Assert.Equal("A50,B30,D10", Tags(page => new SaveData(reader).CopyPage(0, 0, page)));
		});
	}

	[Fact]
	public void BoardKeepsOrderCapacityAndBestScores()
	{
		SaveSlotCache board = new(3);
		bool Store(string tag, int score) => board.StoreEntry(new(tag, score));
		// Non-short-circuit & runs all three stores.
		Assert.True(Store("A", 10) & Store("B", 20) & Store("C", 30));
		Assert.False(Store("D", 5));
		// E20 ties B20 and displaces A10, and is listed before B, so the later of equal scores
		// ranks higher.
		Assert.True(Store("E", 20));
		Assert.Equal("C30,E20,B20", Tags(page => board.CopyPage(0, page)));
		Assert.False(board.Contains("A"));
		// | runs all three: a lower score, an equal score for the same gamer and an empty gamertag
		// are each rejected.
		Assert.False(Store("B", 15) | Store("B", 20) | Store("", 99));
		Assert.True(Store("B", 40));
		Assert.Equal("B40,C30,E20", Tags(page => board.CopyPage(0, page)));
	}

	[Fact]
	public void FriendRanksAndPageBounds()
	{
		SaveSlotCache board = new(10);
		foreach (var (tag, score) in new[] { ("X", 60), ("F1", 50), ("Y", 40), ("F2", 30), ("Z", 20), ("Me", 10) })
			board.StoreEntry(new(tag, score));
		SignedInGamer me = SignedInGamer.SignIn(PlayerIndex.Four, "Me", "F1", "F2", "Absent");
		PresenceInfo[] page = new PresenceInfo[2];
		// Ranks are X 1, F1 2, Y 3, F2 4, Z 5, Me 6. The count of 3 covers F1, F2 and Me, because
		// Absent has no entry.
		Assert.Equal(3, board.GetFriendCount(me));
		Assert.Equal(1, board.FillFriendPage(page, me));
		Assert.Equal("Me", page[0].GetGamertag());
		Assert.Equal(6, Rank(page[0]));
		Assert.Null(page[1]);
		board.CopyFriendPage(0, page, me);
		Assert.Equal(new object[] { 2, 4 }, page.Select(Rank));
		Assert.Equal(2, board.FillPageByName(page, "Me"));
		// Six entries at two per page give pages 0 to 2, so -1 and 3 leave every row null.
		foreach (int outside in new[] { -1, 3 })
		{
			board.CopyPage(outside, page);
			Assert.All(page, Assert.Null);
		}
	}

	[Fact]
	public void HashDigestMatchesMd5()
	{
		HashCalculator hasher = new();
		void Matches(byte[] data)
		{
			Md5State s = (Md5State)Get(hasher, "digestState");
			Assert.Equal(MD5.HashData(data), new[] { s.StateA, s.StateB, s.StateC, s.StateD }.SelectMany(BitConverter.GetBytes));
		}
		// Lengths 55 to 64 straddle the point where MD5 padding (0x80 plus the 8-byte length)
		// needs an extra 64-byte block.
		foreach (int length in new[] { 0, 3, 55, 56, 57, 63, 64, 120, 200 })
		{
			byte[] data = Enumerable.Range(0, length).Select(i => (byte)(i * 37 + 11)).ToArray();
			hasher.SetData(data);
			Matches(data);
			// Latin-1 maps each byte to the char of the same value, so the string path must give
			// the same digest.
			hasher.SetDataFromString(Encoding.Latin1.GetString(data));
			Matches(data);
		}
	}
}
