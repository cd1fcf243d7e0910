using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the real game once (it needs a display, e.g. Xvfb, and ALSOFT_DRIVERS=null), with its
/// own isolated storage, and runs it frame by frame for the tests.
/// </summary>
public sealed class GameFixture : IDisposable
{
    internal readonly GameHost Game;

    public GameFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("game-tests").FullName);
        Game = new GameHost();
        Game.RunOneFrame();
    }

    internal const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>
    /// Reads or writes a private field, of type t or of the object's own type.
    /// </summary>
    internal static object Get(object o, string field, Type t = null) => (t ?? o.GetType()).GetField(field, Hidden).GetValue(o);

    internal static void Set(object o, string field, object v, Type t = null) => (t ?? o.GetType()).GetField(field, Hidden).SetValue(o, v);

    internal GameContext Screens()
    {
        foreach (IGameComponent component in Game.Components)
            if (component is GameContext context)
                return context;
        return null;
    }

    internal GameScreen Top()
    {
        List<GameScreen> screens = (List<GameScreen>)Get(Screens(), "screens");
        return screens.Count > 0 ? screens[screens.Count - 1] : null;
    }

    internal void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Game.RunOneFrame();
    }

    /// <summary>
    /// An input state in which the given keys went down this frame for player one.
    /// </summary>
    internal static InputState Press(params Keys[] keys)
    {
        InputState input = new InputState();
        input.KeyboardStates[0] = new KeyboardState(keys);
        return input;
    }

    /// <summary>
    /// The game is left to the end of the process: MonoGame shares audio state between Game
    /// instances, and the crash-report test makes another one.
    /// </summary>
    public void Dispose()
    {
    }
}

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
}
