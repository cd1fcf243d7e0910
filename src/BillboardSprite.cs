using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

/// <summary>
/// A textured billboard that fills a BasicEffect for drawing. The Effect field must be set before
/// Draw is called.
/// </summary>
sealed class BillboardSprite : Billboard {
    public BasicEffect Effect;

    public BillboardSprite(Vector3 position, float xDim, float yDim, Vector3 normal, bool mirror, bool vShear)
        : base(position, xDim, yDim, normal, mirror, vShear) {
        
    }

    public override void Draw(ref Matrix View, ref Matrix Projection, GraphicsDevice GD) {
        // Rebuild before the texture check, so a pending size or texture change takes effect
        // first.
        if (NeedsRebuild())
            Rebuild();

        // Nothing to draw without a texture.
        if (GetTexture() == null)
            return;

        // Build raw matrix.
        Matrix World = Transform;
        // Flat sprites turn to face Anchor on every axis, with the world up axis as their up;
        // other sprites keep Transform unchanged.
        if (IsFlat)
            World *= Matrix.CreateBillboard(GetPosition(), Anchor, Vector3.UnitY, null);

        // Set effect parameters.
        Effect.World = World;
        Effect.View = View;
        Effect.Projection = Projection;
        Effect.Texture = GetTexture();
    }
}
