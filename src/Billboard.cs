using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A textured quad in the scene. Its textured side faces along the normal.
/// </summary>
internal class Billboard
{
	internal readonly bool IsFlat;
	
	internal Vector3 Anchor;
	
	private float alpha = 1f;
	
	protected Matrix Transform;
	
	private Texture2D texture = null;
	
	private bool isDirty;
	internal readonly bool IsVisible;
	
	private Vector3 position;
	
	private Vector3 normal;
	
	private Vector2 size;
	
	private bool isRotated;
	
	private static VertexPositionNormalTexture[] vertices =
		new VertexPositionNormalTexture[4];
	
	private static BasicEffect effect = null;
	
	internal Billboard(Vector3 center, float width, float height, Vector3 facing,
		bool flat, bool visible)
	{
		IsFlat = flat;
		SetPosition(center);
		SetSize(width, height);
		SetNormal(facing);
		IsVisible = visible;
	}
	
	/// <summary>
	/// The quad is unit-sized and centred on the origin, facing +Z. The vertices are ordered
	/// bottom-left, bottom-right, top-left, top-right, and texture coordinates are shifted into
	/// 0..1.
	/// </summary>
	static Billboard()
	{
		Vector2 bottomLeft = new Vector2(-0.5f, -0.5f);
		Vector2 topLeft = new Vector2(-0.5f, 0.5f);
		Vector2 bottomRight = new Vector2(0.5f, -0.5f);
		Vector2 topRight = new Vector2(0.5f, 0.5f);
		Vector2 textureOffset = new Vector2(0.5f, 0.5f);
		
		vertices[0] = new VertexPositionNormalTexture(new Vector3(bottomLeft, 0f),
			Vector3.UnitZ, bottomLeft + textureOffset);
		vertices[2] = new VertexPositionNormalTexture(new Vector3(topLeft, 0f),
			Vector3.UnitZ, topLeft + textureOffset);
		vertices[1] = new VertexPositionNormalTexture(new Vector3(bottomRight, 0f),
			Vector3.UnitZ, bottomRight + textureOffset);
		vertices[3] = new VertexPositionNormalTexture(new Vector3(topRight, 0f),
			Vector3.UnitZ, topRight + textureOffset);
	}
	
	internal void SetPosition(Vector3 value)
	{
		position = value;
		isDirty = true;
	}

	internal Vector3 GetPosition()
	{
		return position;
	}

	internal void SetSize(float width, float height)
	{
		size = new Vector2(width, height);
		isDirty = true;
	}

	internal Vector2 GetSize()
	{
		return size;
	}

	internal void SetNormal(Vector3 value)
	{
		normal = value;
		isDirty = true;
	}

	internal Vector3 GetNormal()
	{
		return normal;
	}

	internal void SetTexture(Texture2D value)
	{
		texture = value;
	}

	internal Texture2D GetTexture()
	{
		return texture;
	}

	internal void SetAlpha(float value)
	{
		alpha = value;
	}

	internal float GetAlpha()
	{
		return alpha;
	}

	internal void SetRotated(bool value)
	{
		isRotated = value;
		isDirty = true;
	}

	internal bool NeedsRebuild()
	{
		return isDirty;
	}

	/// <summary>
	/// Scales the unit quad to the size (a rotated quad first turns a quarter in its plane), turns
	/// it so its textured side faces along the normal, image upright, and moves it to the position.
	/// A flat quad stays at the origin: drawing moves it there facing Anchor.
	/// </summary>
	internal void Rebuild()
	{
		Transform = (isRotated ? Matrix.CreateRotationZ(MathHelper.PiOver2) : Matrix.Identity) *
			Matrix.CreateScale(size.X, size.Y, 1f) *
			Matrix.CreateWorld(IsFlat ? Vector3.Zero : position, normal, Vector3.Down);
		isDirty = false;
	}

	internal void Draw(ref Matrix view, ref Matrix projection)
	{
		if (texture != null)
		{
			Draw(ref view, ref projection, texture.GraphicsDevice);
		}
	}

	/// <summary>
	/// Draws the quad with the shared BasicEffect. Only a visible billboard applies its alpha.
	/// </summary>
	public virtual void Draw(ref Matrix view, ref Matrix projection, GraphicsDevice device)
	{
		if (NeedsRebuild())
		{
			Rebuild();
		}
		if (texture == null)
		{
			return;
		}
		if (effect == null)
		{
			effect = new BasicEffect(device);
			effect.TextureEnabled = true;
		}
		effect.World = IsFlat ? Transform * Matrix.CreateBillboard(position, Anchor, Vector3.UnitY, null) : Transform;
		effect.View = view;
		effect.Projection = projection;
		effect.Texture = texture;
		effect.Alpha = IsVisible ? alpha : 1f;
		effect.CurrentTechnique.Passes[0].Apply();
		device.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
	}
}
