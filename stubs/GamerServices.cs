// SKELETON (contract): stand-in for Xbox LIVE sign-in (Microsoft.Xna.Framework.GamerServices).
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        AtMenu,
        Winning,
        CoOpLevel,
        Level,
    }

    public static class Guide
    {
        public static bool IsTrialMode { get { return true; } }
        public static bool IsVisible { get { return false; } }
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients) { throw null; }
    }

    public abstract class Gamer
    {
        public string Gamertag { get { throw null; } }
        public static SignedInGamerCollection SignedInGamers { get { throw null; } }
    }

    public sealed class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index] { get { throw null; } }
        public IEnumerator<SignedInGamer> GetEnumerator() { throw null; }
        IEnumerator IEnumerable.GetEnumerator() { throw null; }
    }

    public sealed class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;
        public bool IsSignedInToLive { get { throw null; } }
        public GamerPrivileges Privileges { get { throw null; } }
        public GamerPresence Presence { get { throw null; } }
        public FriendCollection GetFriends() { throw null; }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { throw null; } }
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode;
        public int PresenceValue;
    }

    public sealed class FriendGamer : Gamer
    {
        public bool IsOnline { get { throw null; } }
    }

    public sealed class FriendCollection : IEnumerable<FriendGamer>
    {
        public int Count { get { throw null; } }
        public FriendGamer this[int index] { get { throw null; } }
        public IEnumerator<FriendGamer> GetEnumerator() { throw null; }
        IEnumerator IEnumerable.GetEnumerator() { throw null; }
    }

    public sealed class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get { throw null; } }
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get { throw null; } }
    }

    public sealed class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
