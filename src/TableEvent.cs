/// <summary>
/// SKELETON (contract).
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

		public TableEvent SetTeam(bool firstPlayer, bool strong) { throw null; }
	}
}
