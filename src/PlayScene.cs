using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract).
/// </summary>
internal sealed partial class PlayScene
{
	internal void Start(ScoreEntry entry) { throw null; }
	private void CreateGuides() { throw null; }
}
