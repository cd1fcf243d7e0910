using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Controller rumble. The calls reach GamePad.SetVibration and stop after their duration.
/// </summary>
internal static class Bootstrapper
{
    /// <summary>
    /// Base duration of a rumble.
    /// </summary>
    public static TimeSpan RumbleDuration = TimeSpan.FromMilliseconds(200);

    // Time left of each player's rumble.
    private static readonly TimeSpan[] remaining = new TimeSpan[4];

    /// <summary>
    /// Registers the component that stops rumbles when their time is up.
    /// </summary>
    public static void Initialize(Game game)
    {
        game.Components.Add(new RumbleTimer(game));
    }

    public static void Rumble(PlayerIndex player)
    {
        Rumble(player, 0.5f, 0.5f);
    }

    public static void Rumble(PlayerIndex player, float lowFrequency, float highFrequency)
    {
        Rumble(player, RumbleDuration, lowFrequency, highFrequency);
    }

    public static void Rumble(PlayerIndex player, TimeSpan duration, float lowFrequency, float highFrequency)
    {
        GamePad.SetVibration(player, lowFrequency, highFrequency);
        remaining[(int)player] = duration;
    }

    /// <summary>
    /// Counts the rumbles down and stops them.
    /// </summary>
    private sealed class RumbleTimer : GameComponent
    {
        public RumbleTimer(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < remaining.Length; i++)
            {
                if (remaining[i] > TimeSpan.Zero)
                {
                    remaining[i] -= gameTime.ElapsedGameTime;
                    if (remaining[i] <= TimeSpan.Zero)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
                    }
                }
            }
        }
    }
}
