using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// SKELETON (contract): a textured quad in the scene.
/// </summary>
internal partial class Billboard
{
	internal void SetPosition(Vector3 value) { throw null; }
	internal Vector3 GetPosition() { throw null; }
	internal void SetSize(float width, float height) { throw null; }
	internal Vector2 GetSize() { throw null; }
	internal void SetNormal(Vector3 value) { throw null; }
	internal Vector3 GetNormal() { throw null; }
	internal void SetTexture(Texture2D value) { throw null; }
	internal Texture2D GetTexture() { throw null; }
	internal void SetAlpha(float value) { throw null; }
	internal float GetAlpha() { throw null; }
	internal void SetRotated(bool value) { throw null; }
	internal bool NeedsRebuild() { throw null; }
	internal void Rebuild() { throw null; }
	internal void Draw(ref Matrix view, ref Matrix projection) { throw null; }
	public virtual void Draw(ref Matrix view, ref Matrix projection, GraphicsDevice device) { throw null; }
}
