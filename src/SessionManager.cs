using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

/// <summary>
/// Drives the leaderboard saves and exchanges for the signed-in gamer
/// </summary>
public sealed class SessionManager : GameComponent
{
	public enum SessionState
	{
		Idle,
		Saving,
		Loading,
	}

	/// <summary>
	/// Stand-in for the network session: the packets sent come back to this manager.
	/// </summary>
	private readonly LoopbackSession network = new LoopbackSession();
	private readonly PacketWriter writer = new PacketWriter();
	private readonly PacketReader reader = new PacketReader();

	private SignedInGamer gamer;
	private SaveData save;
	private SessionState state;
	/// <summary>
	/// Set when an entry was stored, so another pass runs once the current one is done.
	/// </summary>
	private bool pending;
	/// <summary>
	/// An exclusive dialog waiting for the current pass to end.
	/// </summary>
	private ConfirmDialog waiting;

	/// <param name="players">Most gamers a session holds; the loopback stand-in holds the local one only</param>
	public SessionManager(int players, Game game) : base(game)
	{
	}

	/// <summary>
	/// Start the work for the gamer and the save: a pass that sends every entry and reads back what arrives
	/// </summary>
	public void SetGamer(SignedInGamer gamer, SaveData save)
	{
		this.gamer = gamer;
		this.save = save;
		StartPass();
	}

	public SessionState GetState()
	{
		return state;
	}

	/// <summary>
	/// An entry was stored, so the boards are sent again
	/// </summary>
	public void OnEntryStored()
	{
		pending = true;
	}

	private void StartPass()
	{
		pending = false;
		save.CollectLeaderboards();
		save.ResetWriteCursor(1);
		state = SessionState.Saving;
	}

	/// <summary>
	/// One packet per update: Saving sends the fresh entries up to the end marker, then Loading
	/// reads the received packets up to the end marker and saves the boards if anything changed.
	/// </summary>
	public override void Update(GameTime gameTime)
	{
		if (state == SessionState.Saving)
		{
			if (save.WriteNextPacket(writer))
			{
				state = SessionState.Loading;
			}
			network.SendData(writer);
		}
		else if (state == SessionState.Loading)
		{
			if (network.IsDataAvailable)
			{
				network.ReceiveData(reader);
				if (save.ReceivePacket(reader))
				{
					save.SaveToStorage();
					state = SessionState.Idle;
				}
			}
		}
		else if (pending && gamer != null)
		{
			StartPass();
		}

		if (waiting != null && state == SessionState.Idle)
		{
			Show(waiting, false);
			waiting = null;
		}
		base.Update(gameTime);
	}

	/// <summary>
	/// Run the dialog (see Show)
	/// </summary>
	internal void Run(ConfirmDialog dialog, bool exclusive)
	{
		Show(dialog, exclusive);
	}

	/// <summary>
	/// Put the dialog on screen; an exclusive one waits until no save or load is running
	/// </summary>
	internal void Show(ConfirmDialog dialog, bool exclusive)
	{
		if (exclusive && state != SessionState.Idle)
		{
			waiting = dialog;
			return;
		}
		foreach (IGameComponent component in Game.Components)
		{
			if (component is GameContext)
			{
				((GameContext)component).AddScreen(dialog, null);
			}
		}
	}
}
