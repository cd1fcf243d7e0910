using Microsoft.Xna.Framework;

/// <summary>
/// SKELETON (contract). GetView's flag is GameHost.IsDebugEnabled(): which of the two render
/// passes (eyes) runs.
/// </summary>
internal sealed partial class Camera
{
	internal void Update(GameTime gameTime) { throw null; }
	internal void GetView(bool firstEye, out Matrix view) { throw null; }
	internal Matrix GetView(bool firstEye) { throw null; }
	internal Vector3 GetPosition() { throw null; }
	internal float GetFitDistance(float width, float height) { throw null; }
	internal void LookAt(Vector3 newPosition, Vector3 newTarget) { throw null; }
	internal float GetTransitionProgress() { throw null; }
}
