using System;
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
        Assert.IsType<MainMenuScreen4>(fixture.Top());
        Assert.NotNull(ScoreEntry.GetFirst());
        Assert.Equal(26, ScoreEntry.FirstSlots.Length);
    }

    [Fact]
    public void CrashReportWrapsRowsAtNinetyCharacters()
    {
        string message = new string('x', 200) + "\n" + new string('y', 10);
        // Not disposed: MonoGame shares audio and input state between Game instances in one process.
        TextGame report = new TextGame(message);
        string text = (string)GameFixture.Get(report, "m_Text");
        Assert.Equal(new[] { 90, 90, 20, 10 }, Array.ConvertAll(text.Split('\n'), row => row.Length));
    }
}
