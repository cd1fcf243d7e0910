/*
 * Drives the title menu, options, pause menu, confirm dialog, trial purchase screen, gallery and
 * other screens through the shared game's screen stack, using simulated key input. The constructor
 * waits for the title menu to settle, records its intro time, intro flag and selection, and skips
 * any intro still running; Dispose removes gallery components and every screen above the menu, and
 * then restores those values. Key sends one input state built from the given keys, Until runs up
 * to 300 frames for a condition and then asserts it, and Stack reads the context's private screen
 * list, so Settle and Gone can wait for a transition to end or a screen to leave. Progress
 * snapshots every entry's score and label and restores and saves them when disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static GameFixture;
using S = ScoreEntry;

[Collection("game")]
public sealed class ScreenTests : IDisposable
{
	static void Key(GameScreen s, params Keys[] k) => s.HandleInput(GameFixture.Press(k));
	/// <summary>
	/// Assumes menu entry i is a TextCycler.
	/// </summary>
	static int Idx(GameScreen s, int i) => ((TextCycler)s.GetMenuEntries()[i]).GetCurrentIndex();
	/// <summary>
	/// Only the elapsed time is set; the total time stays zero.
	/// </summary>
	static GameTime Step(double ms) => new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));

	readonly GameFixture fixture;
	readonly GameContext ctx;
	readonly TitleScreen menu;
	readonly object intro0, show0;
	readonly int sel0;

	public ScreenTests(GameFixture f)
	{
		fixture = f;
		ctx = f.Screens();
		menu = Assert.IsType<TitleScreen>(f.Top());
		Settle(menu);
		(intro0, show0, sel0) = (Get(menu, "introRemaining"), Get(menu, "showIntro"), menu.GetSelectedIndex());
		if ((TimeSpan)intro0 > TimeSpan.Zero) Key(menu, Keys.Enter); // skips the intro
	}

	public void Dispose()
	{
		// ToArray copies the matches, so components can be removed while looping over them.
		foreach (var c in fixture.Game.Components.OfType<CarouselMenu>().ToArray()) fixture.Game.Components.Remove(c);
		while (fixture.Top() != menu && fixture.Top() != null) ctx.RemoveScreen(fixture.Top());
		// freeCamera is static, so its value would otherwise carry into later tests.
		TitleScreen.freeCamera = false;
		Set(menu, "introRemaining", intro0);
		Set(menu, "showIntro", show0);
		menu.SetSelectedIndex(sel0);
		fixture.Frames(2);
	}

	List<GameScreen> Stack => (List<GameScreen>)Get(ctx, "screens");
	void Until(Func<bool> done) { for (int i = 0; i < 300 && !done(); i++) fixture.Frames(1); Assert.True(done()); }
	void Settle(GameScreen s) => Until(() => s.GetTransitionPosition() <= 0f);
	void Gone(GameScreen s) => Until(() => !Stack.Contains(s));
	/// <summary>
	/// Index 2 of the title menu opens the level list, as the main-menu test shows.
	/// </summary>
	void ToLevels() { menu.SetSelectedIndex(2); Key(menu, Keys.Enter); fixture.Frames(1); }

	static string ReadOpt()
	{
		using var s = GameHost.OpenStorage(false);
		if (!s.FileExists("opt.txt")) return null;
		using var r = new StreamReader(s.OpenFile("opt.txt", FileMode.Open));
		return r.ReadToEnd();
	}

	static void WriteOpt(string text)
	{
		using var s = GameHost.OpenStorage(false);
		s.DeleteFile("opt.txt");
		// Null text leaves no options file, which the fallback test reads as a missing file.
		if (text != null) using (var w = new StreamWriter(s.CreateFile("opt.txt"))) w.Write(text);
	}

	/// <summary>
	/// Builds a fresh options screen through its non-public constructor; the tests read the options
	/// file back through it.
	/// </summary>
	static MainMenuScreen ReadOptions() => (MainMenuScreen)Activator.CreateInstance(typeof(MainMenuScreen), true);

	sealed class Progress : IDisposable
	{
		readonly (S, int, string)[] kept = S.AllSlots.SelectMany(s => s).Select(e => (e, e.GetScore(), e.GetLabel())).ToArray();

		public void Dispose()
		{
			S.ResetAll();
			// The label is set directly even for zero scores, because Update is only called for
			// positive ones.
			foreach (var (e, score, label) in kept) { if (score > 0) e.Update(score, label); Set(e, "label", label); }
			S.Save(ButtonCode.A);
			S.Save(ButtonCode.B);
			GameHost.GetOverlay().ScrollBy(-1);
		}
	}

	[Fact]
	public void MainMenuSkipsIntroMovesAndSwitchesLists()
	{
		var intro = (MenuItem[])Get(menu, "introItems");
		var levels = (MenuItem[])Get(menu, "levelItems");
		Set(menu, "introRemaining", TimeSpan.FromSeconds(5));
		Key(menu, Keys.Enter);
		// Enter during the intro only zeroes the remaining time, and the intro list stays in
		// place.
		Assert.Equal(TimeSpan.Zero, Get(menu, "introRemaining"));
		fixture.Frames(1);
		Assert.Equal(intro, menu.GetMenuEntries());

		menu.SetSelectedIndex(0);
		string moves = "";
		foreach (Keys k in new[] { Keys.Up, Keys.Down, Keys.Down, Keys.Down }) { Key(menu, k); moves += menu.GetSelectedIndex(); }
		Assert.Equal("0122", moves); // the main menu does not wrap
		Key(menu, Keys.Enter); // play all levels
		fixture.Frames(1);
		Assert.Equal(levels, menu.GetMenuEntries());
		// Escape returns to the intro list and resets the selection to 0.
		Key(menu, Keys.Escape);
		fixture.Frames(1);
		Assert.Equal(intro, menu.GetMenuEntries());
		Assert.Equal(0, menu.GetSelectedIndex());
	}

	[Fact]
	public void FreeCameraTogglesWithRightShoulderFromFortyEntries()
	{
		var shoulder = new InputState();
		// Player one's pad with only the right shoulder held.
		shoulder.GamePadStates[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.RightShoulder);
		using (new Progress())
		{
			S.ResetAll();
			// Slots 0 to 8 reach their third threshold, counting 4 each, and slot 9 reaches its
			// second, counting 3, for 39 in all.
			for (int i = 0; i < 10; i++) S.FirstSlots[i].Update(S.FirstSlots[i].Stage.ScoreThresholds[i < 9 ? 2 : 1], "t");
			Assert.Equal(39, S.CountCompleted(ButtonCode.None));
			menu.HandleInput(shoulder);
			Assert.False(TitleScreen.freeCamera);
			// Raising slot 9 to its third threshold brings the count to 40, and the shoulder then
			// toggles the camera.
			S.FirstSlots[9].Update(S.FirstSlots[9].Stage.ScoreThresholds[2], "t");
			menu.HandleInput(shoulder);
			Assert.True(TitleScreen.freeCamera);
			menu.HandleInput(shoulder);
			Assert.False(TitleScreen.freeCamera);
		}
	}

	[Fact]
	public void OptionsCycleApplyMusicAtOnceAndSaveOnLeaving()
	{
		MainMenuScreen o = MainMenuScreen.Instance;
		string file = ReadOpt();
		// Records the three cycler positions so finally can step each one back.
		int[] found = { Idx(o, 0), Idx(o, 1), Idx(o, 2) };
		float volume = MediaPlayer.Volume;
		try
		{
			menu.SetSelectedIndex(1);
			Key(menu, Keys.Enter);
			Assert.Same(o, fixture.Top());
			Settle(o);
			o.SetSelectedIndex(0);
			// Cycles the first option, at most nine times, until the mode is None.
			for (int n = 0; n < 9 && o.GetDifficulty() != Difficulty.None; n++) Key(o, Keys.Enter);
			fixture.Frames(1);
			int length = Idx(o, 1);
			Key(o, Keys.Down, Keys.Enter);
			Assert.Equal(length, Idx(o, 1)); // no focus while the mode is None
			// One more press moves the mode to Blue.
			Key(o, Keys.Up, Keys.Enter);
			Assert.Equal(Difficulty.Blue, o.GetDifficulty());
			fixture.Frames(1);
			Key(o, Keys.Down, Keys.Enter);
			// With the mode set, Enter advances the second option, which wraps after 8 values.
			Assert.Equal((length + 1) % 8, Idx(o, 1));

			float before = o.GetVolume();
			// The volume option changes MediaPlayer.Volume straight away.
			Key(o, Keys.Down, Keys.Enter);
			Assert.NotEqual(before, o.GetVolume());
			Assert.Equal(o.GetVolume(), MediaPlayer.Volume);

			Key(o, Keys.Escape);
			Gone(o);
			MainMenuScreen read = ReadOptions();
			// Leaving saves the options, and a freshly read screen shows the same three positions.
			Assert.Equal(new[] { Idx(o, 0), Idx(o, 1), Idx(o, 2) }, new[] { Idx(read, 0), Idx(read, 1), Idx(read, 2) });
		}
		finally
		{
			if (Stack.Contains(o)) { o.ExitScreen(); Gone(o); }
			// Steps back from the last option to the first, because the second option ignores
			// input while the mode is None.
			for (int i = 2; i >= 0; i--)
				for (int n = 0; n < 9 && Idx(o, i) != found[i]; n++) o.GetMenuEntries()[i].HandleInput(PlayerIndex.One);
			WriteOpt(file);
			MediaPlayer.Volume = volume;
		}
	}

	[Fact]
	public void OptionsFileMissingOrShortFallsBackToDefaults()
	{
		string file = ReadOpt();
		try
		{
			WriteOpt("Red-Blue 3D" + Environment.NewLine);
			MainMenuScreen o = ReadOptions();
			// A one-line file gives Blue from its text and leaves speed 0.0975 and volume 0.8 at
			// their defaults.
			Assert.Equal((Difficulty.Blue, 0.0975f, 0.8f), (o.GetDifficulty(), o.GetSpeed(), o.GetVolume()));
			WriteOpt(null);
			o = ReadOptions();
			// With no file, the mode is None.
			Assert.Equal((Difficulty.None, 0.0975f, 0.8f), (o.GetDifficulty(), o.GetSpeed(), o.GetVolume()));
			WriteOpt("Flashbulb" + Environment.NewLine + "9 Minutes" + Environment.NewLine + "On" + Environment.NewLine);
			Assert.Equal(1f, ReadOptions().GetVolume()); // music on is full volume
		}
		finally { WriteOpt(file); }
	}

	[Fact]
	public void EscapeInPlayOpensPauseMenuThatContinuesOrEndsTheLevel()
	{
		var play = new GameplayScreen(S.FirstSlots[0]);
		ctx.AddScreen(play, PlayerIndex.One);
		Until(() => play.GetScreenState() == ScreenState.Active);
		Key(play, Keys.Escape);
		var pause = Assert.IsType<PauseMenuScreen>(fixture.Top());
		Settle(pause);
		// The pause menu sits above play without ending it, and the scene is still started.
		Assert.True(Stack.Contains(play) && !play.IsExiting() && GameHost.GetStage().IsStarted);

		Key(pause, Keys.Enter); // continue
		Gone(pause);
		Assert.Same(play, fixture.Top());
		Assert.False(play.IsExiting());

		Key(play, Keys.Escape);
		Assert.Same(pause, fixture.Top());
		Settle(pause);
		Key(pause, Keys.Up, Keys.Enter); // main menu
		Gone(pause);
		Gone(play);
		Assert.Same(menu, fixture.Top()); // no results screen
		// Leaving through the main menu also stops the scene.
		Assert.False(GameHost.GetStage().IsStarted);
	}

	[Fact]
	public void SubScreenOpensAsPopupAndCancelLeaves()
	{
		ToLevels();
		menu.SetSelectedIndex(1);
		Key(menu, Keys.Enter);
		GameScreen sub = fixture.Top();
		// Entry 1 of the level list opens a screen whose type is checked by name only.
		Assert.Equal("SubScreen", sub.GetType().Name);
		fixture.Frames(2);
		Assert.Equal(ScreenState.Active, menu.GetScreenState()); // not covered
		Key(sub, Keys.Enter);
		// Enter on it leaves it on top.
		Assert.Same(sub, fixture.Top());
		Key(sub, Keys.Escape);
		Assert.Same(menu, fixture.Top());
	}

	[Fact]
	public void ConfirmDialogRunsItsActionOnlyOnYes()
	{
		int runs = 0;
		// Each case gets a fresh dialog; runs is a running total, so only the third case, Enter on
		// the default choice, adds one.
		foreach (var (keys, expected) in new[] { (new[] { Keys.Escape }, 0), (new[] { Keys.Down, Keys.Enter }, 0), (new[] { Keys.Enter }, 1) })
		{
			var dialog = new ConfirmDialog(() => runs++);
			ctx.AddScreen(dialog, PlayerIndex.One);
			Settle(dialog);
			Key(dialog, keys);
			Gone(dialog);
			Assert.Equal(expected, runs);
		}
	}

	[Fact]
	public void RestoreDefaultsInOptionsResetsProgressOnConfirm()
	{
		MainMenuScreen o = MainMenuScreen.Instance;
		using (new Progress())
		{
			// Adds 50, so at least one score is positive before the reset.
			S.FirstSlots[0].Update(S.FirstSlots[0].GetScore() + 50, "t");
			// Shows the optional entry, which is selected below at index 3.
			o.SetOptionalEntryVisible(true);
			ctx.AddScreen(o, PlayerIndex.One);
			Settle(o);
			o.SetSelectedIndex(3);
			Key(o, Keys.Enter);
			var confirm = Assert.IsType<PauseScreen>(fixture.Top());
			Settle(confirm);
			Key(confirm, Keys.Enter);
			// Confirming zeroes every score before the dialog has even left.
			Assert.Equal(0, S.CountCompleted(ButtonCode.A));
			Assert.All(S.AllSlots.SelectMany(s => s), e => Assert.Equal(0, e.GetScore()));
			Gone(confirm);
			o.ExitScreen();
			Gone(o);
		}
	}

	[Fact]
	public void XInTrialOpensPurchaseScreenAndBackKeepsTrial()
	{
		Key(menu, Keys.X);
		var buy = Assert.IsType<TrialPurchaseScreen>(fixture.Top());
		Settle(buy);
		Key(buy, Keys.Enter);
		Gone(buy);
		fixture.Frames(1);
		Assert.True(Guide.IsTrialMode);
		// Backing out keeps trial mode, and the menu still has its upsell billboard.
		Assert.NotNull(Get(menu, "upsellBillboard"));
	}

	[Fact]
	public void GalleryMovesPagesForwardAndBackThenCloses()
	{
		ToLevels();
		menu.SetSelectedIndex(3);
		Key(menu, Keys.Enter);
		// The gallery runs as a game component, not as a screen on the stack.
		CarouselMenu c = fixture.Game.Components.OfType<CarouselMenu>().Single();
		Key(menu, Keys.Escape); // the menu waits while the gallery is open
		Assert.False((bool)Get(menu, "showIntro"));

		// The gallery polls the keyboard itself.
		var down = (List<Keys>)Get(null, "_keys", typeof(Keyboard));
		// A press and then a release, each followed by a 16 ms update, so each tap is seen as one
		// fresh press.
		void Tap(Keys k) { down.Add(k); c.Update(Step(16)); down.Remove(k); c.Update(Step(16)); }
		c.Update(Step(16));
		Tap(Keys.Down);
		Assert.Equal((ScreenState.Main, 1), (c.GetScreen(), c.GetSelectedIndex()));
		string pages = "";
		foreach (Keys k in new[] { Keys.Enter, Keys.Enter, Keys.Escape, Keys.Escape }) { Tap(k); pages += c.GetScreen() + " "; }
		// Enter goes from Main to Detail to Screenshots, and Escape steps back the same way.
		Assert.Equal("Detail Screenshots Detail Main ", pages);
		Set(c.Items[1], "frames", new Texture2D[0]); // an item without screenshots keeps its detail page
		Tap(Keys.Enter);
		Tap(Keys.Enter);
		// With an empty frame array, Enter leaves the gallery on Detail.
		Assert.Equal(ScreenState.Detail, c.GetScreen());
		Set(c.Items[1], "frames", null);
		Tap(Keys.Escape);
		// Escape from Detail returns to Main and keeps the gallery open; the next Escape removes
		// it.
		Assert.Contains(c, fixture.Game.Components);
		Tap(Keys.Escape);
		Assert.DoesNotContain(c, fixture.Game.Components);
		fixture.Frames(1);
		Key(menu, Keys.Escape);
		// Once the gallery is gone, Escape restores the intro on the menu.
		Assert.True((bool)Get(menu, "showIntro"));
	}

	[Fact]
	public void WrappedTextAdvancesOneScaledLinePerLine()
	{
		GraphicsDevice device = fixture.Game.GraphicsDevice;
		SpriteFont font = ctx.GetFont();
		using RenderTarget2D target = new(device, 300, 600);
		using SpriteBatch batch = new(device);
		device.SetRenderTarget(target);
		device.Clear(Color.Transparent);
		batch.Begin();
		// Draws "I I" at scale 2 in a box one pixel narrower than the doubled width, which forces
		// a wrap onto two lines.
		batch.DrawWrappedString(font, "I I", new Rectangle(0, 0, (int)(font.MeasureString("I I").X * 2) - 1, 600), new TextExtensions.TextOptions { SpriteScale = 2, Color = Color.White });
		batch.End();
		device.SetRenderTarget(null);
		Color[] pixels = new Color[300 * 600];
		target.GetData(pixels);
		// A row has ink if any pixel is not fully transparent; a row above 0 counts as blank, so
		// row 0 can be a line top.
		bool Ink(int y) => y >= 0 && Enumerable.Range(0, 300).Any(x => pixels[y * 300 + x].A > 0);
		int[] tops = Enumerable.Range(0, 600).Where(y => Ink(y) && !Ink(y - 1)).ToArray();
		Assert.Equal(2, tops.Length);
		// The two line tops should be twice the font's line height apart.
		Assert.Equal(font.MeasureString("I").Y * 2, tops[1] - tops[0], 1f);
	}

	[Fact]
	public void RumbleStopsOncePastItsDuration()
	{
		var timer = fixture.Game.Components.OfType<GameComponent>().Single(c => c.GetType().Name == "RumbleTimer");
		// Holds the remaining rumble time per player; index 2 is PlayerIndex.Three.
		var left = (TimeSpan[])Get(null, "remaining", typeof(Bootstrapper));
		Bootstrapper.Rumble(PlayerIndex.Three);
		// One millisecond short of the duration the rumble is still running, and two more
		// milliseconds end it.
		timer.Update(Step(Bootstrapper.RumbleDuration.TotalMilliseconds - 1));
		Assert.True(left[2] > TimeSpan.Zero);
		timer.Update(Step(2));
		Assert.True(left[2] <= TimeSpan.Zero);
	}

	[Fact]
	public void TransitionsEndAndSelectionWraps()
	{
		var s = new PauseMenuScreen(ctx.GetFont());
		ctx.AddScreen(s, PlayerIndex.One);
		try
		{
			// 325 ms is half the transition, so the position is 0.5.
			s.Update(Step(325), false, false);
			Assert.Equal((ScreenState.TransitionOn, 0.5f), (s.GetScreenState(), s.GetTransitionPosition()));
			Key(s, Keys.Down); // ignored until on
			s.Update(Step(325), false, false);
			// The second half finishes the transition, and the selection is still 0 because the
			// earlier Down was ignored.
			Assert.Equal((ScreenState.Active, 0), (s.GetScreenState(), s.GetSelectedIndex()));
			Key(s, Keys.Up);
			// Selection here wraps: Up from 0 goes to 2, and Down from 2 back to 0.
			Assert.Equal(2, s.GetSelectedIndex());
			Key(s, Keys.Down);
			Assert.Equal(0, s.GetSelectedIndex());

			s.ExitScreen();
			s.Update(Step(325), false, false);
			// Leaving also takes two steps, and the screen is only removed after the second one.
			Assert.Equal(ScreenState.TransitionOff, s.GetScreenState());
			Assert.Contains(s, Stack);
			s.Update(Step(325), false, false);
			Assert.DoesNotContain(s, Stack);

			ctx.AddScreen(s, PlayerIndex.One); // comes back from fully off
			s.Update(Step(325), false, false);
			Assert.Equal((ScreenState.TransitionOn, 0.5f), (s.GetScreenState(), s.GetTransitionPosition()));
		}
		finally { ctx.RemoveScreen(s); }
	}
}
