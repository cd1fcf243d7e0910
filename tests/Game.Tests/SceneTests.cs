/*
 * Checks the 3D scene helpers on their own: the stereo camera, timed entities, explosion sprites
 * and billboard transforms. A second class, joined to the shared game collection, checks the
 * cross-fade of the global play scene when the level changes. Step builds a GameTime from an
 * elapsed time and a total time in seconds and is reused by PlaySceneTests, and Near compares
 * vectors within 0.001.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public sealed class SceneTests
{
    /// <summary>
    /// GameTime takes the total time first and the elapsed time second.
    /// </summary>
    internal static GameTime Step(double seconds, double total = 0) => new GameTime(TimeSpan.FromSeconds(total), TimeSpan.FromSeconds(seconds));

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"{expected} {actual}");

    [Fact]
    public void EyesSitApartAndLookAtTheSameTarget()
    {
        Camera camera = new Camera(16f / 9f);
        Vector3 target = new Vector3(1, 2, 9);
        camera.LookAt(new Vector3(0, 0, -5), target);
        // A full second lets the eased move of about 469 ms finish before the views are read.
        camera.Update(Step(1));
        Matrix first = camera.GetView(true), second = camera.GetView(false);
        // The translation of an inverted view matrix is that eye's position.
        Vector3 a = Matrix.Invert(first).Translation, b = Matrix.Invert(second).Translation;
        Assert.Equal(0.2f, Vector3.Distance(a, b), 3);
        Near(camera.GetPosition(), (a + b) / 2);
        // Seen from the second eye, the first eye lies at negative X.
        Assert.True(Vector3.Transform(a, second).X < 0, "the first eye is on the left");
        foreach (Matrix view in new[] { first, second })
        {
            Vector3 seen = Vector3.Transform(target, view); // straight ahead
            // Each eye turns toward the target instead of looking parallel, so the target sits on
            // both view axes.
            Assert.True(Math.Abs(seen.X) + Math.Abs(seen.Y) < 1e-3f);
        }
    }

    [Fact]
    public void LookAtEasesOverItsTimeAndARepeatDoesNotRestart()
    {
        Camera camera = new Camera(1f);
        Vector3 start = camera.GetPosition(), end = new Vector3(0, 0, -10);
        camera.LookAt(end, Vector3.Zero);
        camera.Update(Step(0.2345)); // half the 469 ms, eased to 3/4
        Near(Vector3.Lerp(start, end, 0.75f), camera.GetPosition());
        // Asking again for the same end point mid-move keeps the running ease, so another 0.2345 s
        // reaches the end exactly.
        camera.LookAt(end, Vector3.Zero);
        camera.Update(Step(0.2345));
        Near(end, camera.GetPosition());
        camera.LookAt(start, Vector3.Zero); // starts where it stands
        // A new LookAt doesn't jump; the position stays put until the next update.
        Near(end, camera.GetPosition());
    }

    [Fact]
    public void FitDistanceFramesTheBoard()
    {
        Camera camera = new Camera(16f / 9f);
        foreach (Vector2 area in new[] { new Vector2(8, 12), new Vector2(30, 6) })
        {
            float z = camera.GetFitDistance(area.X, area.Y);
            // A negative distance places the camera on -Z, looking toward the origin.
            Assert.True(z < 0);
            camera.LookAt(new Vector3(0, 0, z), Vector3.Zero);
            camera.Update(Step(1));
            Matrix clip = Matrix.CreateLookAt(camera.GetPosition(), Vector3.Zero, Vector3.UnitY) * camera.Projection;
            Vector4 corner = Vector4.Transform(new Vector4(area / 2, 0, 1), clip);
            // A corner of the area lands on the clip edge: the 8 by 12 area is limited by its
            // height at 16:9, and the 30 by 6 area by its width.
            Assert.InRange(Math.Max(Math.Abs(corner.X), Math.Abs(corner.Y)) / corner.W, 0.999f, 1.001f);
        }
    }

    [Fact]
    public void EntityMovesFromToOverItsLifeThenDies()
    {
        Entity entity = new Entity();
        Vector3 from = new Vector3(1, 2, 3), to = new Vector3(5, 2, -1);
        // Interval is the elapsed life; at 1 s of 2 the entity is halfway, (1,2,3) to (5,2,-1)
        // giving (3,2,1).
        entity.SetLife(from, to, TimeSpan.FromSeconds(2));
        entity.Interval = TimeSpan.FromSeconds(1);
        Assert.True(entity.IsAlive());
        Near(new Vector3(3, 2, 1), entity.GetPosition());
        entity.Interval = TimeSpan.FromSeconds(2);
        Assert.False(entity.IsAlive());
        Near(to, entity.GetPosition());
        // Past the end of its life, progress stays at 1.
        entity.Interval = TimeSpan.FromSeconds(3);
        Assert.Equal(1f, entity.GetProgress());
    }

    [Fact]
    public void ExplosionSpritesGrowThenCloseInAndShrink()
    {
        Explosion explosion = new Explosion();
        Vector3 center = new Vector3(1, 2, -3), sum = Vector3.Zero;
        // A sprite's X, Y and Z are its position, taken relative to the centre here, and W is its
        // size.
        Func<int, Vector3> offset = i => new Vector3(explosion.Sprites[i].X, explosion.Sprites[i].Y, explosion.Sprites[i].Z) - center;
        explosion.Spawn(center, Vector3.Forward, 2f, 1f, new Texture2D[10], 4, 1000);
        float radius = offset(0).Length();
        Assert.InRange(radius, 1.8f, 2.0001f);
        // All 11 sprites start on the same radius with zero size, and their offsets cancel out.
        for (int i = 0; i < 11; i++)
        {
            Assert.Equal(radius, offset(i).Length(), 3);
            Assert.Equal(0f, explosion.Sprites[i].W, 4);
            sum += offset(i);
        }
        Near(Vector3.Zero, sum); // evenly spaced around the axis
        explosion.Interval = TimeSpan.FromMilliseconds(1000 * Math.Sqrt(0.5)); // spread 0.5
        explosion.UpdateSprites();
        // At a spread of 0.5, sprite 3 is halfway to the centre and has size 1.3 × 0.065.
        Assert.Equal(radius / 2, offset(3).Length(), 3);
        Assert.Equal(1.3f * 0.065f, explosion.Sprites[3].W, 4);
        explosion.Interval = TimeSpan.FromSeconds(1);
        explosion.UpdateSprites();
        // At 1 s the explosion is dead, and sprite 5 sits at the centre with size 0.7 × 0.065.
        Assert.False(explosion.IsAlive());
        Near(Vector3.Zero, offset(5));
        Assert.Equal(0.7f * 0.065f, explosion.Sprites[5].W, 4);
    }

    static Vector3 Corner(Billboard billboard, float x, float y)
    {
        // Rebuild recomputes the private Transform, which is read through the fixture, and a local
        // quad point is then mapped through it.
        billboard.Rebuild();
        return Vector3.Transform(new Vector3(x, y, 0), (Matrix)GameFixture.Get(billboard, "Transform", typeof(Billboard)));
    }

    [Fact]
    public void BillboardTransformPlacesSizesAndTurnsTheQuad()
    {
        // Corner (-0.5, -0.5) is the image's top-left; seen from -Z, left is +X.
        Billboard back = new Billboard(new Vector3(0, 0, 4), 6, 3, -Vector3.UnitZ, false, true);
        // A 6 by 3 quad at z 4 facing -Z maps local (-0.5, -0.5) to (3, 1.5, 4), so local -x
        // becomes world +X.
        Near(new Vector3(3, 1.5f, 4), Corner(back, -0.5f, -0.5f));
        Near(new Vector3(-3, -1.5f, 4), Corner(back, 0.5f, 0.5f));
        Billboard side = new Billboard(new Vector3(-3, 0, 2), 4, 6, Vector3.UnitX, false, true);
        side.SetRotated(true);
        // After SetRotated, the side quad spans z 0 to 4 and y 3 to -3 at x -3.
        Near(new Vector3(-3, 3, 0), Corner(side, -0.5f, -0.5f));
        Near(new Vector3(-3, -3, 4), Corner(side, 0.5f, 0.5f));
        Billboard flat = new Billboard(new Vector3(5, 5, 5), 1, 1, -Vector3.UnitZ, true, true);
        // With the first flag set, the centre maps to the origin rather than to the position (5,
        // 5, 5).
        Near(Vector3.Zero, Corner(flat, 0, 0));
    }
}

[Collection("game")]
public sealed class PlaySceneTests
{
    public PlaySceneTests(GameFixture fixture) { }

    [Fact]
    public void ChangeLevelFadesTheOldLevelOutAndTheNewIn()
    {
        PlayScene stage = GameHost.GetStage();
        bool started = stage.IsStarted;
        // The private top wall billboard gives the fade's alpha.
        Billboard wall = (Billboard)GameFixture.Get(stage, "topWall");
        double total = 0;
        // Each call advances the scene by 0.1 s and raises the total by the same amount.
        Action step = () => stage.Update(SceneTests.Step(0.1, total += 0.1));
        for (int i = 0; i < 7; i++)
            step(); // ends any fade under way
        ScoreEntry old = stage.GetCurrentLevel();
        ScoreEntry next = old == ScoreEntry.FirstSlots[1] ? ScoreEntry.FirstSlots[2] : ScoreEntry.FirstSlots[1];
        // The alpha falls 0.322 per step from 1 down to 0.034; the next step would reach 0.034 -
        // 0.322 = -0.288, and 0.288 is what the new level shows. It then rises 0.322 per step and
        // stops at 1.
        float[] alphas = { 0.678f, 0.356f, 0.034f, 0.288f, 0.610f, 0.932f, 1f };
        try
        {
            stage.ChangeLevel(next);
            for (int i = 0; i < 7; i++)
            {
                step();
                if (i == 1)
                    stage.ChangeLevel(next); // no restart
                // The old level stays current for the first three steps.
                Assert.Same(i < 3 ? old : next, stage.GetCurrentLevel());
                Assert.Equal(alphas[i], wall.GetAlpha(), 2);
            }
        }
        finally
        {
            // Puts back the original level and the started flag.
            stage.ChangeLevel(old);
            for (int i = 0; i < 7; i++)
                step();
            stage.IsStarted = started;
        }
    }
}
