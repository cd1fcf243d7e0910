using System;
using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract): controller rumble. The calls reach GamePad.SetVibration and stop after
/// their duration.
/// </summary>
internal static class Bootstrapper
{
    public static TimeSpan RumbleDuration;
    public static void Initialize(Game game) { throw null; }
    public static void Rumble(PlayerIndex player) { throw null; }
    public static void Rumble(PlayerIndex player, float lowFrequency, float highFrequency) { throw null; }
    public static void Rumble(PlayerIndex player, TimeSpan duration, float lowFrequency, float highFrequency) { throw null; }
}
