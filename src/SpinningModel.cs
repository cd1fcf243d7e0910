using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Draws a textured model that slowly spins around its Y axis.
/// </summary>
internal sealed class SpinningModel : DrawableGameComponent
{
	/// <summary>
	/// Taken from the camera's projection; passed to the model as its projection.
	/// </summary>
	public Matrix ProjectionMatrix;
	/// <summary>
	/// Taken from the camera's view; passed to the model as its view.
	/// </summary>
	public Matrix ViewMatrix;
	/// <summary>
	/// The model to draw.
	/// </summary>
	public Model Mesh;
	/// <summary>
	/// Whether this model spins every update.
	/// </summary>
	public bool AutoSpin = true;
	/// <summary>
	/// The model's world matrix.
	/// </summary>
	public Matrix WorldTransform = Matrix.Identity;
	/// <summary>
	/// The textures of the model.
	/// </summary>
	private Texture2D[] textures = new Texture2D[1];
	/// <summary>
	/// The current rotation around the Y axis.
	/// </summary>
	private float yRotation = 1.0995574f;

	/// <summary>
	/// Makes a new spinning model.
	/// </summary>
	/// <param name="game">The game that's using it.</param>
	public SpinningModel(Game game)
		: base(game)
	{
	}

	/// <summary>
	/// Loads the textures and the model.
	/// </summary>
	protected override void LoadContent()
	{
		for (int i = 0; i < this.textures.Length; i++)
		{
			this.textures[i] = base.Game.Content.Load<Texture2D>
				(StringTable.Get(286209377) + i);
		}
		this.Mesh = base.Game.Content.Load<Model>
			(StringTable.Get(286209387));
		GameHost.ApplyModelStyle(this.Mesh, true, 1f, this.textures[0], Vector3.One * 0.95f);
		base.LoadContent();
	}

	/// <summary>
	/// Draws the model.
	/// </summary>
	/// <param name="gameTime">GameTime</param>
	public override void Draw(GameTime gameTime)
	{
		Camera.Current.GetView(GameHost.IsFirstEye(), out this.ViewMatrix);
		base.Game.GraphicsDevice.BlendState = BlendState.Opaque;
		base.Game.GraphicsDevice.DepthStencilState = DepthStencilState.None;
		this.Mesh.Draw(this.WorldTransform, this.ViewMatrix, this.ProjectionMatrix);
	}

	/// <summary>
	/// Spins the model, if it's allowed to move.
	/// </summary>
	/// <param name="gameTime">GameTime</param>
	public override void Update(GameTime gameTime)
	{
		this.ProjectionMatrix = Camera.Current.Projection;
		// With spinning off, the identity matrix still gets replaced once, so the model is never
		// drawn unscaled.
		if (this.AutoSpin || this.WorldTransform == Matrix.Identity)
		{
			// About 0.00015 radians per update; at 60 updates a second a full turn takes some 12
			// minutes.
			this.yRotation = MathHelper.WrapAngle(this.yRotation + 0.00014544411f);
			this.WorldTransform = Matrix.CreateScale(147.5f) *
				Matrix.CreateRotationY(this.yRotation);
		}
		base.Update(gameTime);
	}
}
