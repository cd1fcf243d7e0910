using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract): a particle that travels from one point to another over its life.
/// </summary>
internal partial class Entity
{
	internal void SetLife(Vector3 from, Vector3 to, System.TimeSpan life) { throw null; }
	internal bool IsAlive() { throw null; }
	internal Vector3 GetPosition() { throw null; }
	internal float GetProgress() { throw null; }
}
