/*
 * Feeds a PlayerReadyScreen hand-built input: Enter for player one and pad buttons for other
 * controllers. It checks which joins and leaves let Enter start a GameplayScreen, and which
 * controller becomes that screen's second player. The finally block pops every screen above the
 * one captured at the start, clears the stage's started flag and runs two frames for the next test
 * on the shared game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[Collection("game")]
public sealed class CoopTests
{
    private readonly GameFixture fixture;

    public CoopTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Only the given controller's slot gets a pad state, with just that button held and the sticks
    /// and triggers at rest.
    /// </summary>
    private static InputState Pad(PlayerIndex player, Buttons button)
    {
        InputState input = new InputState();
        input.GamePadStates[(int)player] = new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, button);
        return input;
    }

    [Fact]
    public void SecondControllerJoinsAndLeavesAndOnlyTheControllingPlayerStarts()
    {
        GameContext screens = fixture.Screens();
        GameScreen top = fixture.Top();
        PlayerReadyScreen ready = new PlayerReadyScreen(screens, ScoreEntry.SecondSlots[0]);
        screens.AddScreen(ready, PlayerIndex.One);
        try
        {
            ready.HandleInput(GameFixture.Press(Keys.Enter));
            ready.HandleInput(Pad(PlayerIndex.Two, Buttons.A));
            ready.HandleInput(Pad(PlayerIndex.Three, Buttons.A));
            ready.HandleInput(Pad(PlayerIndex.Three, Buttons.B));
            Assert.Same(ready, fixture.Top());

            ready.HandleInput(Pad(PlayerIndex.Two, Buttons.B));
            ready.HandleInput(GameFixture.Press(Keys.Enter));
            Assert.Same(ready, fixture.Top());

            ready.HandleInput(Pad(PlayerIndex.Three, Buttons.A));
            ready.HandleInput(GameFixture.Press(Keys.Enter));
            Assert.Equal(PlayerIndex.Three, Assert.IsType<GameplayScreen>(fixture.Top()).secondPlayer);
        }
        finally
        {
            while (fixture.Top() != top)
                screens.RemoveScreen(fixture.Top());
            GameHost.GetStage().IsStarted = false;
            fixture.Frames(2);
        }
    }
}
