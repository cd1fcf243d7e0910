/*
 * Drives the running game through a shared fixture, stepping frames and reading or writing private
 * state by reflection to check the title screen, the save-icon blend, frame counting and
 * crash-report wrapping. Each test sees the game as earlier tests left it, since the collection
 * shares one fixture instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public sealed class StartTests
{
    private readonly GameFixture fixture;

    public StartTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void GameReachesItsMainMenu()
    {
        fixture.Frames(2);
        Assert.IsType<TitleScreen>(fixture.Top());
        Assert.NotNull(ScoreEntry.GetFirst());
        Assert.Equal(26, ScoreEntry.FirstSlots.Length);
    }

    [Fact]
    public void SaveIconFadesOverTheScene()
    {
        GameHost game = fixture.Game;
        Assert.Equal(Difficulty.None, MainMenuScreen.Instance.GetDifficulty()); // one view per frame
        Rectangle icon = (Rectangle)GameFixture.Get(game, "saveIconBounds");
        // Renders one scene with the icon's static frame count forced to the given value and
        // returns the back-buffer pixel at the icon's center.
        Color Center(int iconFrames)
        {
            GameFixture.Set(null, "saveIconFrames", iconFrames, typeof(GameHost));
            GameFixture.Set(game, "framestart", false);
            typeof(GameHost).GetMethod("RenderScene", GameFixture.Hidden).Invoke(game, new object[] { new GameTime() });
            Color[] pixel = new Color[1];
            game.GraphicsDevice.GetBackBufferData(new Rectangle(icon.Center.X, icon.Center.Y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }
        Texture2D texture = (Texture2D)GameFixture.Get(game, "saveIcon");
        Color[] texels = new Color[texture.Width * texture.Height];
        texture.GetData(texels);
        // For a 32 by 32 texture the index is 512 + 16 = 528, row 16, column 16, the texel under
        // the center pixel.
        Color scene = Center(0), faded = Center(1), texel = texels[texels.Length / 2 + texture.Width / 2];
        Assert.True(scene.R > 30, "the scene shows under the icon");
        Assert.Equal(texel.R / 3f + scene.R * 2 / 3f, faded.R, 3f); // the last of three frames, at a third
    }

    [Fact]
    public void FrameTimerCountsTheFramesOfTheLastWholeSecond()
    {
        FrameTimer timer = new FrameTimer(fixture.Game, TimeSpan.FromSeconds(1 / 60.0));
        // A thread of its own, joined with a time limit: the test stays on the game's (GL) thread.
        int first = -1;
        Thread count = new Thread(() => first = timer.GetFramesSinceSecondChange()) { IsBackground = true };
        count.Start();
        // Join returns false after five seconds, so a hang fails the assertion instead of blocking
        // the run.
        Assert.True(count.Join(5000) && first == 0, "no whole second yet");
        // Timestamps run from 10 s to about 12.48 s, sixty per second, so the second from 11 s to
        // 12 s holds i = 60 through 119.
        GameFixture.Set(timer, "m_TimeValues", Enumerable.Range(0, 150).Select(i => TimeSpan.FromSeconds(10 + i / 60.0)).ToArray());
        Assert.Equal(60, timer.GetFramesSinceSecondChange());
    }

    [Fact]
    public void CrashReportWrapsRowsAtNinetyCharacters()
    {
        string message = new string('x', 200) + "\n" + new string('y', 10);
        // Not disposed: MonoGame shares audio and input state between Game instances in one process.
        TextGame report = new TextGame(message);
        string text = (string)GameFixture.Get(report, "m_Text");
        // The 200 x's split into rows of 90, 90 and 20, and the newline then starts the row of ten
        // y's.
        Assert.Equal(new[] { 90, 90, 20, 10 }, Array.ConvertAll(text.Split('\n'), row => row.Length));
    }
}
