/*
 * Checks how the two lists of score entries are saved to storage, read back, reset, counted, and
 * used by the results and stage-select screens. Read and Write go straight to GameHost storage,
 * and Write deletes the file first, so null text leaves the file absent. Keep, when constructed,
 * snapshots the slot arrays, the two special entries, the four progress files and every score and
 * label, and its Dispose puts all of them back, which is why each test that changes progress wraps
 * its work in using (new Keep()). Reload clears the first slot and calls Initialize to load
 * progress as start-up does.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using S = ScoreEntry;
using static ButtonCode;

[Collection("game")]
public sealed class ProgressTests
{
    /// <summary>
    /// The order matters: index 0 is the first list's score file, 1 the second list's, and 3 the
    /// version marker.
    /// </summary>
    static readonly string[] files = { "levels.txt", "challenges.txt", "editor.txt", "version.txt" };
    /// <summary>
    /// Saved files use the platform line break, so the expected text is built with it.
    /// </summary>
    static readonly string NL = Environment.NewLine;
    readonly GameFixture fixture;

    public ProgressTests(GameFixture f) { fixture = f; }

    static string Read(string file)
    {
        using var s = GameHost.OpenStorage(false);
        // Returns null for a missing file, so Keep can tell an absent file from an empty one.
        if (!s.FileExists(file)) return null;
        using var r = new StreamReader(s.OpenFile(file, FileMode.Open));
        return r.ReadToEnd();
    }

    static void Write(string file, string text)
    {
        using var s = GameHost.OpenStorage(false);
        if (s.FileExists(file)) s.DeleteFile(file);
        // Null text leaves the file deleted.
        if (text != null) using (var w = new StreamWriter(s.CreateFile(file))) w.Write(text);
    }

    // Loads progress as the game does at start-up.
    void Reload() { S.FirstSlots[0] = null; S.Initialize(fixture.Game); }

    static (int, string) At(S e) => (e.GetScore(), e.GetLabel());

    // Restores shared progress.
    sealed class Keep : IDisposable
    {
        /// <summary>
        /// Array.Clone copies each slot array shallowly; the entries inside are the same objects,
        /// so their scores are kept separately in values.
        /// </summary>
        readonly S[][] slots = S.AllSlots.Select(s => (S[])s.Clone()).ToArray();
        readonly object[] special = { S.GetFirst(), S.GetSecond() };
        readonly string[] saved = files.Select(Read).ToArray();
        readonly (int, string)[] values = S.AllSlots.SelectMany(s => s).Select(At).ToArray();

        public void Dispose()
        {
            // Puts the original entry objects back into the first three slot arrays.
            for (int k = 0; k < 3; k++) Array.Copy(slots[k], S.AllSlots[k], slots[k].Length);
            for (int i = 0; i < 2; i++)
                GameFixture.Set(null, i == 0 ? "first" : "second", special[i], typeof(S));
            // ResetAll zeroes every entry, and only entries that had a positive score get it back
            // with their label.
            S.ResetAll();
            foreach (var (e, v) in S.AllSlots.SelectMany(s => s).Zip(values))
                if (v.Item1 > 0) e.Update(v.Item1, v.Item2);
            // Files are written last because ResetAll and Update also write score files, and the
            // saved copies must win.
            for (int i = 0; i < files.Length; i++) Write(files[i], saved[i]);
        }
    }

    [Fact]
    public void SavedScoresAreReadBackPerKind()
    {
        using (new Keep())
        {
            S.FirstSlots[3].Update(77, "ann");
            S.SecondSlots[2].Update(42, "bob");
            // Each list is saved before the reload, so both files hold the new scores.
            S.Save(A); S.Save(B);
            Reload();
            Assert.Equal((77, "ann"), At(S.FirstSlots[3]));
            Assert.Equal((42, "bob"), At(S.SecondSlots[2]));

            // Blank and colon-less lines use no slot.
            Write(files[0], "\n5:a\nnocolon\n7:b\n");
            Reload();
            // The two valid lines fill slots 0 and 1 in order, and slot 2 is left with score 0 and
            // a null label.
            Assert.Equal(new[] { (5, "a"), (7, "b"), (0, null) }, S.FirstSlots.Take(3).Select(At));
        }
    }

    [Fact]
    public void VersionZeroSavesMoveAroundTheTutorialSlot()
    {
        using (new Keep())
        {
            // With the version file gone, the loader treats the saves as version 0.
            Write(files[3], null);
            // Writes 26 lines, 1:n1 through 26:n26.
            Write(files[0], string.Concat(Enumerable.Range(1, 26).Select(i => i + ":n" + i + "\n")));
            Reload();
            // Every old line moves down one slot: slot 0 becomes an entry with score 0 and an
            // empty label, and n1 lands in slot 1.
            Assert.Equal(new[] { (0, ""), (1, "n1"), (2, "n2") }, S.FirstSlots.Take(3).Select(At));
            Assert.Equal((25, "n25"), At(S.FirstSlots[25]));
            // Loading writes version 1 and rewrites the scores file in the new layout.
            Assert.Equal("1", Read(files[3]));
            Assert.StartsWith("0:" + NL + "1:n1" + NL, Read(files[0]));
        }
    }

    [Fact]
    public void ResetAllZeroesAndCountsFollowMedals()
    {
        using (new Keep())
        {
            S.ResetAll();
            S.FirstSlots[0].Update(55, "a"); // thresholds 30, 55, 80
            // An entry with a positive score counts 1, plus 1 for each threshold it reaches: 55
            // against 30, 55 and 80 gives 1 + 2 = 3.
            Assert.Equal(3, S.CountCompleted(A));
            S.FirstSlots[0].Update(0, null);
            // A zero score counts nothing.
            Assert.Equal(0, S.CountCompleted(A));
            S.FirstSlots[0].Update(55, "a");
            S.FirstSlots[1].Update(84, "b"); // thresholds 32, 58, 84
            S.SecondSlots[9].Update(1, "c");
            // Slot 1's 84 reaches all three thresholds for 4, which with slot 0's 3 makes 7; the
            // second list's score of 1 counts 1.
            Assert.Equal((7, 1), (S.CountCompleted(A), S.CountCompleted(B)));

            S.ResetAll();
            Assert.All(S.AllSlots.SelectMany(s => s), e => Assert.Equal(0, e.GetScore()));
            Assert.Equal((0, 0), (S.CountCompleted(A), S.CountCompleted(B)));
            for (int k = 0; k < 2; k++)
                Assert.Equal(string.Concat(Enumerable.Repeat("0:" + NL, S.AllSlots[k].Length)), Read(files[k]));
        }
        // These are read after Keep has restored progress: slots 1, 6 and 9 of the first list and
        // slot 3 of the second report locked.
        Assert.Equal(new[] { true, false, true, true, true, true, false, true, true, false }, S.FirstSlots.Take(10).Select(e => e.IsUnlocked()));
        Assert.Equal(new[] { true, true, true, false }, S.SecondSlots.Take(4).Select(e => e.IsUnlocked()));
    }

    [Fact]
    public void ResultsScreenStoresOnlyAStrictlyBetterBest()
    {
        S entry = S.FirstSlots[0];
        // The results screen reads its result from this entry's stage, so the stage is finished
        // directly below.
        PinballTable stage = entry.Stage;
        using (new Keep())
            try
            {
                S.ResetAll();
                stage.LaunchFromFirstFlipper();
                stage.Balls.Clear();
                stage.Targets.ForEach(p => Array.Clear(p.Cells));
                // Launching, then removing every ball and clearing every panel cell, leaves a
                // level with no balls and no targets, and a zero-length update lets the table take
                // that in.
                stage.Update(0f);

                // Building the screen is enough to store the result, and it is built a second time
                // for the tie.
                Action results = () => new ResultsScreen(entry, PlayerIndex.One, null, fixture.Screens());
                results();
                string name = ResultsScreen.GetGamertag(PlayerIndex.One);
                // The new best of 120 is stored under player one's gamertag and saved as the first
                // line of the first list's file.
                Assert.Equal((120, name), At(entry));
                Assert.StartsWith("120:" + name + NL, Read(files[0]));

                entry.Update(120, "tie");
                results();
                // A repeat 120 is not strictly better than the stored 120, so the label set
                // beforehand stays.
                Assert.Equal("tie", entry.GetLabel());
            }
            finally { stage.Reset(); }
    }

    [Fact]
    public void FirstClearThenNextLevelStartsTheNextPlayableLevel()
    {
        StageSelectScreen overlay = GameHost.GetOverlay();
        Func<GameScreen> top = fixture.Top;
        using (new Keep())
            try
            {
                S.ResetAll();
                overlay.ScrollBy(-1);
                overlay.SetSelectedIndex(0);
                fixture.Screens().AddScreen(overlay, PlayerIndex.One);
                fixture.Frames(70);
                overlay.HandleInput(GameFixture.Press(Keys.Enter));
                GameScreen play = Assert.IsType<GameplayScreen>(top());
                fixture.Frames(40);
                play.HandleInput(GameFixture.Press(Keys.Enter)); // launches a ball
                PinballTable stage = S.FirstSlots[0].Stage;
                // The same trick as in the results test: no balls and empty panels end the level
                // without play.
                stage.Balls.Clear();
                stage.Targets.ForEach(p => Array.Clear(p.Cells));
                // Waits at most 600 frames for the results screen to come up.
                for (int i = 0; i < 600 && !(top() is ResultsScreen); i++) fixture.Frames(1);
                GameScreen results = Assert.IsType<ResultsScreen>(top());
                // Waits for the results screen's transition to reach 0 before sending Enter.
                for (int i = 0; i < 300 && results.GetTransitionPosition() > 0f; i++) fixture.Frames(1);

                results.HandleInput(GameFixture.Press(Keys.Enter)); // next level; level 02 is locked in the trial
                // From slot 0, next level skips slot 1 and starts FirstSlots[2]; this is confirmed
                // by reading the gameplay screen's private entry.
                Assert.Same(S.FirstSlots[2], GameFixture.Get(Assert.IsType<GameplayScreen>(top()), "entry"));
            }
            finally
            {
                while (top() != overlay) fixture.Screens().RemoveScreen(top());
                GameHost.GetStage().IsStarted = false;
                overlay.ScrollBy(-1);
                overlay.ExitScreen();
                fixture.Frames(150);
            }
    }

    [Fact]
    public void StageSelectSwitchesColumnsAndMovesTheCursor()
    {
        StageSelectScreen overlay = GameHost.GetOverlay();
        int start = overlay.GetSelectedIndex();
        // Sends one key press and returns the entry under the cursor afterwards.
        Func<Keys, S> press = key => { overlay.HandleInput(GameFixture.Press(key)); return overlay.GetCurrentEntry(); };
        fixture.Screens().AddScreen(overlay, PlayerIndex.One);
        try
        {
            fixture.Frames(70);
            overlay.SetSelectedIndex(0);
            Assert.Same(S.FirstSlots[0], press(Keys.Up)); // no wrap to the end
            press(Keys.Down);
            // Two Downs from slot 0 land on slot 2.
            Assert.Same(S.FirstSlots[2], press(Keys.Down));
            // Left in the first column leaves the cursor where it is.
            Assert.Same(S.FirstSlots[2], press(Keys.Left));
            // Right switches to the second list at its index 0.
            Assert.Same(S.SecondSlots[0], press(Keys.Right));
            fixture.Frames(60);
            Assert.Same(S.SecondSlots[1], press(Keys.Down));
            Assert.Same(S.SecondSlots[1], press(Keys.Right)); // there is no third column
            Assert.Same(S.FirstSlots[2], press(Keys.Left)); // column 0 kept its cursor
            fixture.Frames(60);

            // Level n opens once drawn with n-1 counted.
            using (new Keep())
            {
                S.ResetAll();
                overlay.ScrollBy(-1);
                // After a reset only the first level is available.
                Assert.True(overlay.IsLevelAvailable(S.FirstSlots[0], true));
                Assert.Equal(0, overlay.GetSelectedIndex());
                Assert.False(overlay.IsLevelAvailable(S.FirstSlots[1], true));
                // A score of 30 on slot 0, followed by a scroll past every item, makes slot 2
                // available but not slot 3.
                S.FirstSlots[0].Update(30, "a");
                overlay.ScrollBy(overlay.CountItems());
                Assert.True(overlay.IsLevelAvailable(S.FirstSlots[2], false));
                Assert.False(overlay.IsLevelAvailable(S.FirstSlots[3], false));
                // The first special entry makes IsLevelAvailable throw a plain Exception.
                Assert.Throws<Exception>(() => overlay.IsLevelAvailable(S.GetFirst(), false));

                // Confirm: an uncleared level only plays a sound, level 2 is locked in the trial and
                // opens the purchase screen, a cleared level starts.
                foreach ((int index, Type opens) in new[] { (3, typeof(StageSelectScreen)), (1, typeof(TrialPurchaseScreen)), (0, typeof(GameplayScreen)) })
                {
                    overlay.SetSelectedIndex(index);
                    overlay.HandleInput(GameFixture.Press(Keys.Enter));
                    Assert.IsType(opens, fixture.Top());
                    // Whatever Enter opened is removed, so the next index starts again from the
                    // overlay.
                    if (fixture.Top() != overlay)
                        fixture.Screens().RemoveScreen(fixture.Top());
                }
                GameHost.GetStage().IsStarted = false;
            }
        }
        finally
        {
            overlay.ScrollBy(-1);
            overlay.SetSelectedIndex(start);
            overlay.ExitScreen();
            fixture.Frames(150);
        }
    }
}
