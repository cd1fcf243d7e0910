/*
 * Pools Explosion objects and draws their sprites with a single Billboard, grouped by texture. Ten
 * static 1×1 pale colour textures serve as the groups. Update has to run before Draw each frame:
 * it clears and refills the per-texture lists of Vector4 values, whose XYZ is a position and whose
 * W is a size, and Draw reads those lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

internal sealed class ParticleRenderer
{
    public ParticleRenderer(Game game)
    {
        for (int i = 0; i < textures.Length; i++)
        {
            Texture2D texture = textures[i] = new Texture2D(game.GraphicsDevice, 1, 1);
            // Each colour has one random channel forced to zero (red for i = 0, blue for i = 1,
            // green for i = 2, then repeating) and is blended 80% of the way from white. The fixed
            // seed gives the same colours on every run.
            texture.SetData<Color>(new[] { new Color (Vector3.Lerp(Vector3.One, new Vector3(i % 3 == 0 ? 0.0f : (float)random.NextDouble(), (i + 1) % 3 == 0 ? 0.0f : (float)random.NextDouble(), (i + 2) % 3 == 0 ? 0.0f : (float)random.NextDouble()), 0.8f)) });
            batches.Add(textures[i], new List<Vector4>(40));
        }
    }
    private static readonly Random random = new Random(1);
    private static readonly Texture2D[] textures = new Texture2D[10];

    private Matrix view, projection;
    private readonly Billboard billboard = new Billboard(Vector3.Zero, 0.025f, 0.025f, -Vector3.UnitZ, true, false);
    private readonly List<Explosion> explosions = new List<Explosion>();
    private readonly Dictionary<Texture2D, List<Vector4>> batches = new Dictionary<Texture2D, List<Vector4>>(textures.Length);

    public void Emit(Vector3 position, Vector3 direction, float spread, float size, int first, int count)
    {
        // The first dead explosion is reused. The pool grows up to 1000, and once it is full,
        // further emits are dropped.
        int index = 0;
        while (index < explosions.Count && explosions[index].IsAlive()) index++;
        if (index == explosions.Count)
        {
            if (explosions.Count < 1000)
                explosions.Add(new Explosion());
            else return;
        }

        explosions[index].Spawn(position, direction, spread, size, textures, first, count);
    }

    public void Update(GameTime gameTime)
    {
        projection = Camera.Current.Projection;

        int i;
        // The lists are cleared every update, so dead explosions leave the draw lists.
        for (i = 0; i < textures.Length; i++)
            batches[textures[i]].Clear();

        int frame;
        foreach (var explosion in explosions)
            if(explosion.IsAlive()) {
                explosion.Interval += gameTime.ElapsedGameTime;
                explosion.UpdateSprites();
                // Each live explosion adds exactly 11 sprites, and Frames[frame] picks the texture
                // list each sprite goes into.
                for (frame = 0; frame < 11; frame++)
                    batches[explosion.Frames[frame]].Add(explosion.Sprites[frame]);
            }
    }

    public void Draw()
    {
        // The view is taken per eye on each Draw, while the projection comes from the last Update.
        view = Camera.Current.GetView(GameHost.IsFirstEye());
        billboard.Anchor = Camera.Current.GetPosition();

        for (int i = 0; i < textures.Length; i++)
        {
            billboard.SetTexture(textures[i]);
            List<Vector4> sprites = batches[textures[i]];

            for (int j = 0; j < sprites.Count; j++)
            {
                // The one billboard is moved, resized and drawn again for every sprite.
                billboard.SetPosition(new Vector3(sprites[j].X, sprites[j].Y, sprites[j].Z));
                billboard.SetSize(sprites[j].W, sprites[j].W);
                billboard.Draw(ref view, ref projection);
            }
        }
    }
}
