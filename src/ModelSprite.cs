/*
 * Draws the model returned by GameHost.GetTargetModel, with a world matrix fixed at construction
 * and this sprite's alpha and texture. Callers set the public view and projection before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A coloured or textured in-game model
/// </summary>
internal sealed class ModelSprite
{
    public float alpha;
    private readonly Matrix world;
    public Matrix view, projection;
    public Texture2D texture;

    public ModelSprite(Texture2D modelTexture, Vector3 position, float size)
    {
        this.texture = modelTexture;
        // Scale is applied before translation, so size does not scale the position.
        this.world = Matrix.CreateScale(size) * Matrix.CreateTranslation(position);
        this.alpha = 1.0f;
    }

    public void Draw()
    {
        var model = GameHost.GetTargetModel();
        GameHost.ApplyModelStyle(model, false, alpha, texture, Vector3.Zero);
        model.Draw(this.world, view, projection);
    }
}
