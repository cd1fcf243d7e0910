using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

/// <summary>
/// SKELETON (contract): drives the leaderboard saves and exchanges for the signed-in gamer.
/// </summary>
public sealed class SessionManager : GameComponent
{
	public enum SessionState
	{
		Idle,
		Saving,
		Loading,
	}

	public SessionManager(int players, Game game) : base(game) { throw null; }
	public void SetGamer(SignedInGamer gamer, SaveData save) { throw null; }
	public SessionState GetState() { throw null; }
	public void OnEntryStored() { throw null; }
	internal void Run(ConfirmDialog dialog, bool exclusive) { throw null; }
	internal void Show(ConfirmDialog dialog, bool exclusive) { throw null; }
}
