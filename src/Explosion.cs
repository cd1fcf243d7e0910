/*
 * Spawn fixes the explosion at a point and picks its textures, radius, sprite size and eleven
 * directions. UpdateSprites then lays out eleven sprites from the progress of its life, packing
 * position in xyz and size in w.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class Explosion : Entity
{
	private float radius, spriteSize;
	
	internal readonly Texture2D[] Frames = new Texture2D[11];
	
	internal readonly Vector4[] Sprites = new Vector4[11];
	
	private readonly Vector3[] directions = new Vector3[11];
	
	private static readonly Vector3 stretch = new Vector3(1f, 1f, 1.1f);
	
	private static Texture2D[] texturePool = null;
	
	internal Explosion()
	{
		// sit back and do nothing
	}
	
	internal void Spawn(Vector3 center, Vector3 axis, float size, float power, Texture2D[] textures, int textureCount, int durationMs)
	{
		// From and to are equal, so the velocity is zero and Position stays at the centre.
		SetLife(center, center, System.TimeSpan.FromMilliseconds(durationMs));
		
		if (texturePool == null)
		{
			texturePool = new Texture2D[textures.Length];
		}
		
		for (int index = 0; index < textureCount; index++)
		{
			texturePool[index] = textures[GameHost.random.Next(textures.Length)];
		}
		
		// The radius falls between 0.9 and 1 times size × power; the sprite size stops growing at
		// 0.065 once power reaches 1/3.
		radius = size * MathHelper.Lerp(power * 0.9f, power, (float) GameHost.random.NextDouble());
		spriteSize = 0.065f * System.Math.Min(1.0f, power * 3);
		for (int index = 0; index < 11; index++)
		{
			float angle = 6.2831855f * index / 11;
			directions[index] = ParticleEmitter.RotateAroundAxis(angle, axis) * stretch;
			
			Frames[index] = texturePool[GameHost.random.Next(textureCount)];
		}
		UpdateSprites();
	}
	
	internal void UpdateSprites()
	{
		// Spread runs from 1 to 0, so the sprites close in from the radius. At progress 0.5,
		// distance is 0.75 × radius and scale is 0.65 × spriteSize.
		float spread = 1.0f - GetProgress() * GetProgress();
		float distance = spread * radius;
		float scale = spriteSize * (spread < 0.5f ? MathHelper.SmoothStep(0.7f, 1.3f, spread * 2) : MathHelper.SmoothStep(1.3f, 0f, (spread - 0.5f) * 2));
		for (int index = 0; index < 11; index++)
		{
			Sprites[index] = new Vector4(Position + directions[index] * distance, scale);
		}
	}
}
