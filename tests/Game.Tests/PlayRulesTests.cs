/*
 * Checks the pinball table's play rules by building tables from inline XML and stepping them.
 * Table wraps a body of panel elements, made by Panel, in a level element with default size, entry
 * balls and a lifeLost of 100. Step replaces every ball with one ball at a chosen x, z, team and
 * combo count, runs one 1/60 s update and returns the kinds of the events that update raised. The
 * "game" collection makes xUnit run these tests one at a time with the other tests that share the
 * game's statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Xunit;
using Kind = PinballTable.TableEvent.ImpactKind;
using E = Expression;

// Tables play sounds through GameHost statics.
[Collection("game")]
public sealed class PlayRulesTests
{
    public PlayRulesTests(GameFixture fixture) { }

    /// <summary>
    /// The body goes after a newline just before the closing tag. The default lifeLost of 100 is
    /// what GetTimeLeft reports in the first test.
    /// </summary>
    static PinballTable Table(string body, string size = "width='6' height='4' depth='8'", string balls = "neutral,neutral,neutral,neutral") =>
        new PinballTable(Xml("<level " + size + " cue='t' entryDoorColors='" + balls + "' paddleSpawns='neutral,,,' lifeLost='100'>" + body + "\n</level>"));

    static XmlReader Xml(string text) => XmlReader.Create(new StringReader(text));

    /// <summary>
    /// Each row string becomes one text line of the panel. The tests read the character at position
    /// x of a row as cell Cells[x, row].
    /// </summary>
    static string Panel(int depth, string type, params string[] rows) =>
        "<panel i='" + depth + "' type='" + type + "'>\n" + string.Join("\n", rows) + "\n</panel>\n";

    // Runs one 1/60 s step for a single ball at y 0.5 (vz 6: it moves 0.1).
    static Kind[] Step(PinballTable t, float x, float z, float vz, E team = E.Neutral, int stacks = 0)
    {
        // Clearing first leaves exactly one ball, so Balls[0] in the tests is always the ball just
        // stepped.
        t.Balls.Clear();
        // Stacks seeds the combo count that the paddle pays out and then resets.
        t.Balls.Add(new Piece(team, new Vector3(x, 0.5f, z), new Vector3(0f, 0f, vz)) { Stacks = stacks });
        return t.Update(1f / 60f).Select(e => e.Kind).ToArray();
    }

    [Fact]
    public void LevelPlaysFromLaunchToCompletion()
    {
        // A 4 by 2 board with one panel at depth 2 whose only nonzero cell is the last one of the
        // second row.
        PinballTable t = Table(Panel(2, "neutral", "0000", "0001"), "width='4' height='2' depth='6'");
        t.Update(10f); // no ball in play: the clock stands still
        Assert.Equal(100f, t.GetTimeLeft());
        t.LaunchFromFirstFlipper();
        var kinds = new List<Kind>();
        // The loop is capped at 300 frames (5 s) so a ball that never drains can't hang the test,
        // and it stops as soon as no ball is in play.
        for (int i = 0; i < 300 && t.HasBallsInPlay(); i++) kinds.AddRange(t.Update(1f / 60f).Select(e => e.Kind));
        // Last ball home: 1 combo + 5.
        Assert.Equal(new[] { Kind.Wall, Kind.Panel, Kind.Flipper }, kinds.Distinct());
        // Every target is hit and the score is 6, yet IsComplete stays false until one more update
        // has run.
        Assert.Equal((true, false, 6), (t.AllTargetsHit(), t.IsComplete(), t.GetScore()));
        t.Update(0.1f);
        Assert.True(t.IsComplete());
        // Reset brings back all four entry balls and clears the score and the target hits.
        t.Reset();
        Assert.Equal((4, 0, false), (t.GetBallsRemaining(), t.GetScore(), t.AllTargetsHit()));
    }

    [Fact]
    public void PaddleReturnsMatchingBallsInsideTheSlabAndPaysCombos()
    {
        PinballTable t = Table(Panel(4, "neutral", "111111"));
        // Centres the first paddle at x 3; its y of 0.5 matches the ball height that Step uses.
        t.Flippers[0].offset = new Vector2(3f, 0.5f);
        // Places the ball dx to the right of the paddle centre, starting 0.1 beyond zAfter so that
        // after its 0.1 move toward -z it ends at zAfter; for example, zAfter -0.05 starts at z
        // 0.05.
        Func<float, float, E, bool> hits = (dx, zAfter, team) => Step(t, 3f + dx, zAfter + 0.1f, -6f, team).Contains(Kind.Flipper);

        Assert.True(hits(0.5f, -0.05f, E.Neutral));
        Assert.True(t.Balls[0].GetVelocity().Z > 0f);
        // A ball that is still at z 0.05 after the step is not returned.
        Assert.False(hits(0.5f, 0.05f, E.Neutral));
        // The reach shrinks toward the slab faces.
        Assert.False(hits(0.95f, -0.01f, E.Neutral));
        Assert.True(hits(0.95f, -0.45f, E.Neutral));

        // With the paddle's target set to Light, Dark balls pass through while Light and Neutral
        // balls are returned.
        t.Flippers[0].target = E.Light;
        Assert.False(hits(0f, -0.2f, E.Dark));
        Assert.True(hits(0f, -0.2f, E.Light));
        Assert.True(hits(0f, -0.2f, E.Neutral));

        // Combo payouts by panel hits.
        int[] paid = Enumerable.Range(0, 7).Select(stacks =>
        {
            int before = t.GetScore();
            // Each run moves from z 0.15 to 0.05 at the paddle centre with 0 to 6 stacks; the
            // payout is the change in score, and the stacks must be back to zero afterwards.
            Step(t, 3f, 0.05f, -6f, E.Neutral, stacks);
            Assert.Equal(0, t.Balls[0].Stacks);
            return t.GetScore() - before;
        }).ToArray();
        // The payout doesn't grow at an even rate: 4 stacks pay 8, but 5 stacks pay 15.
        Assert.Equal(new[] { 0, 1, 3, 6, 8, 15, 18 }, paid);
    }

    [Fact]
    public void PanelCellsApplyTheirPowerUps()
    {
        // The neutral panel at depth 2 has cells 4, 5, 6, 7, 2 and 0 in x order, and the dark
        // panel at depth 5 is all 1s.
        PinballTable t = Table(Panel(2, "neutral", "456720") + Panel(5, "dark", "111111"));
        Grid panel = t.Targets[0], dark = t.Targets[1];
        Func<int, int, E, Piece> hit = (x, depth, team) =>
        {
            // The ball starts 0.3 short of the panel and moves +z. A Panel event is expected on
            // the neutral panel for any team, and on the dark panel for every team but Light.
            Assert.Equal(depth == 2 || team != E.Light, Step(t, x + 0.5f, depth - 0.3f, 6f, team).Contains(Kind.Panel));
            // A bounce back toward -z is expected every time, even when no Panel event fires.
            Assert.True(t.Balls[0].GetVelocity().Z < 0f);
            return t.Balls[0];
        };

        Piece ball = hit(0, 2, E.Neutral);
        // Cell 4 turns the neutral ball Dark with one stack and empties itself.
        Assert.Equal((E.Dark, 1, Cell.Empty), (ball.Team, ball.Stacks, panel.Cells[0, 0]));
        Assert.Equal(E.Light, hit(1, 2, E.Neutral).Team);
        // Cell 6, hit by a dark ball, leaves two dark balls.
        hit(2, 2, E.Dark);
        Assert.Equal(new[] { E.Dark, E.Dark }, t.Balls.Select(b => b.Team));
        // Cell 7 turns the single ball into four.
        hit(3, 2, E.Neutral);
        Assert.Equal(4, t.Balls.Count);
        // Cell 2 loads as Sq2, so one hit lowers it to Sq1 rather than emptying it.
        hit(4, 2, E.Neutral);
        Assert.Equal(Cell.Sq1, panel.Cells[4, 0]);

        // Other colour: bounces, no damage.
        hit(0, 5, E.Light);
        Assert.Equal(Cell.Sq1, dark.Cells[0, 0]);
        hit(0, 5, E.Dark);
        Assert.Equal(Cell.Empty, dark.Cells[0, 0]);
    }

    [Fact]
    public void BallHitsTheNearestPanelInItsTravel()
    {
        PinballTable t = Table(Panel(5, "neutral", "200000") + Panel(3, "neutral", "200000") + Panel(3, "dark", "200000"));
        // Targets are sorted by depth, and the two depth-3 panels come first.
        Assert.Equal(new[] { 3, 3, 5 }, t.Targets.Select(p => p.Depth));
        // Only one depth-3 panel is struck per step: moving +z from 2.7 damages the first, and
        // moving -z from 3.3 damages the second.
        Step(t, 0.5f, 2.7f, 6f);
        Assert.Equal(new[] { Cell.Sq1, Cell.Sq2 }, t.Targets.Take(2).Select(p => p.Cells[0, 0]));
        Step(t, 0.5f, 3.3f, -6f);
        Assert.Equal(new[] { Cell.Sq1, Cell.Sq1 }, t.Targets.Take(2).Select(p => p.Cells[0, 0]));
    }

    [Fact]
    public void CompletionBanksLeftoverSecondsAndUnusedBalls()
    {
        PinballTable t = Table("");
        t.LaunchFromFirstFlipper();
        t.Update(2.5f); // the clock runs; the ball is lost
        // The ball has drained, but completion waits for the next update.
        Assert.False(t.HasBallsInPlay() || t.IsComplete());
        t.Update(1f / 60f);
        // With no targets, completion banks the 97.5 seconds left on the 100 s clock as 97 points.
        Assert.Equal((true, 97), (t.IsComplete(), t.GetScore()));
        // Over the next five seconds the three unused balls are banked at 5 points each (97 + 15),
        // and the ball count drops to 0, though IsDone is still false.
        for (int i = 0; i < 5; i++) t.Update(1f);
        Assert.Equal((false, 97 + 3 * 5, 0), (t.IsDone(), t.GetScore(), t.GetBallsRemaining()));
        t.Update(0.6f);
        Assert.True(t.IsDone());
    }

    [Fact]
    public void PanelsWithoutWhitespaceBetweenThemAllLoad()
    {
        // Panels written back to back with no text between them still both load, and they come out
        // sorted by depth.
        PinballTable t = new PinballTable(Xml("<level width='2' height='1' depth='6' cue='t' entryDoorColors='neutral' paddleSpawns='neutral,,,'><panel i='4' type='dark'>01</panel><panel i='2' type='neutral'>10</panel></level>"));
        Assert.Equal(new[] { 2, 4 }, t.Targets.Select(p => p.Depth));
    }

    [Fact]
    public void ParserRejectsBadLevels()
    {
        // Table nests this body inside its own level, so a nested level, like an unknown door
        // element, is expected to throw a plain Exception.
        Assert.Throws<Exception>(() => Table("<level width='1' height='1' depth='1' cue='x' entryDoorColors='dark' paddleSpawns=',,,' />"));
        Assert.Throws<Exception>(() => Table("<door />"));
        // An unknown entry-door colour and an unknown panel type both throw FormatException.
        Assert.Throws<FormatException>(() => Table("", balls: "neutral,Purple"));
        Assert.Throws<FormatException>(() => Table(Panel(2, "grey", "111111")));
        // This level is built without Table, so it has no lifeLost and has dark doors and spawns,
        // and it is expected to throw FormatException.
        Assert.Throws<FormatException>(() => new PinballTable(Xml("<level width='4' height='2' depth='6' cue='t' entryDoorColors='dark' paddleSpawns='dark,,,' />")));
    }
}
