/// <summary>
/// What a ball hit in one frame, handed to sounds, rumble and particles.
/// </summary>
internal sealed partial class PinballTable
{
	public partial struct TableEvent
	{
		public enum ImpactKind
		{
			Silent,
			Burst,
			Panel,
			Wall,
			Flipper,
		}

		/// <summary>
		/// Returns a copy marked with the paddle's side: IsNew for the first player's paddles,
		/// IsPending for a strong rumble.
		/// </summary>
		public TableEvent SetTeam(bool firstPlayer, bool strong)
		{
			this.IsNew = firstPlayer;
			this.IsPending = strong;
			return this;
		}
	}
}
