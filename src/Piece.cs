using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract): a ball in play.
/// </summary>
internal sealed partial class Piece
{
	internal void Update(float seconds) { throw null; }
	internal Vector3 GetVelocity() { throw null; }
	internal void SetVelocity(Vector3 value) { throw null; }
	internal void SetVelocity(Vector3 normal, float speedChange) { throw null; }
	internal float GetSpeed() { throw null; }
	internal void SetSpeed(float value) { throw null; }
	internal void SetDirection(Vector3 value) { throw null; }
}
