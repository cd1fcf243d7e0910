// Stand-in for Xbox LIVE sign-in (Microsoft.Xna.Framework.GamerServices), which no package serves:
// only the members the game calls. No gamer is signed in and trial mode is on unless a test's own
// call changes that (SignedInGamer.SignIn/SignOut, Guide.IsTrialMode's internal setter).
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
        Paused,
    }

    public static class Guide
    {
        /// <summary>True (unpaid) unless a test sets it.</summary>
        public static bool IsTrialMode { get; internal set; } = true;
        public static bool IsVisible { get { return false; } }
        /// <summary>Stand-in: no message is composed or shown.</summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients) { }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public sealed class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        internal readonly SignedInGamer[] gamers = new SignedInGamer[4];

        /// <summary>The gamer signed in on that controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return gamers[(int)index]; } }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in gamers)
            {
                if (gamer != null)
                {
                    yield return gamer;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        private readonly FriendCollection friends = new FriendCollection();

        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GamerPresence Presence { get; } = new GamerPresence();
        public FriendCollection GetFriends() { return friends; }

        /// <summary>
        /// Test hook: signs a gamer in on the controller (signed in to LIVE, online sessions
        /// allowed, the friends online), replacing any gamer there, and raises SignedIn.
        /// </summary>
        internal static SignedInGamer SignIn(PlayerIndex player, string gamertag, params string[] friendGamertags)
        {
            SignOut(player);
            SignedInGamer gamer = new SignedInGamer();
            gamer.Gamertag = gamertag;
            gamer.IsSignedInToLive = true;
            foreach (string friend in friendGamertags)
            {
                gamer.friends.friends.Add(new FriendGamer(friend, true));
            }
            SignedInGamers.gamers[(int)player] = gamer;
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
            return gamer;
        }

        /// <summary>
        /// Test hook: signs out the gamer on the controller, if any, and raises SignedOut.
        /// </summary>
        internal static void SignOut(PlayerIndex player)
        {
            SignedInGamer gamer = SignedInGamers.gamers[(int)player];
            if (gamer == null)
            {
                return;
            }
            SignedInGamers.gamers[(int)player] = null;
            if (SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; } = true;
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode;
        public int PresenceValue;
    }

    public sealed class FriendGamer : Gamer
    {
        internal FriendGamer(string gamertag, bool isOnline)
        {
            Gamertag = gamertag;
            IsOnline = isOnline;
        }

        public bool IsOnline { get; internal set; }
    }

    public sealed class FriendCollection : IEnumerable<FriendGamer>
    {
        internal readonly List<FriendGamer> friends = new List<FriendGamer>();

        public int Count { get { return friends.Count; } }
        public FriendGamer this[int index] { get { return friends[index]; } }
        public IEnumerator<FriendGamer> GetEnumerator() { return friends.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    /// <summary>Stand-in: a plain GameComponent.</summary>
    public sealed class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
