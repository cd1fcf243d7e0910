using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract): one panel layer of a level.
/// </summary>
internal sealed partial class Grid
{
	internal void Set(string text) { throw null; }
	internal bool IsCleared() { throw null; }
	internal bool IsCollidable(Piece ball, out Point cell, out Vector3 normal) { throw null; }
}
