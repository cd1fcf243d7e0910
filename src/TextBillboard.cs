using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A billboard whose texture is a RenderTarget2D: text (and an optional
/// background) is drawn into it whenever the font or the text changed.
/// </summary>
internal class TextBillboard : Billboard
{
	/// <summary>
	/// Optional texture drawn behind the text.
	/// </summary>
	public Texture2D BackgroundTexture;
	/// <summary>
	/// The resolution of the text texture.
	/// </summary>
	private readonly Vector2 frameSize;

	/// <summary>
	/// Makes a TextBillboard with a font scale of 1.
	/// </summary>
	public TextBillboard(GraphicsDevice argDev,
		SpriteFont argFont,
		Vector2 argFrame, Vector3 argPos,
		float argWidth, float argHeight, Vector3 argNormal, bool offCenter, bool getFont)
		: this(argDev, argFont, 1f, argFrame, argPos, argWidth, argHeight, argNormal,
		offCenter, getFont)
	{ }

	/// <summary>
	/// Determines what the font's base color should be.
	/// The colors on the font texture itself will affect this.
	/// </summary>
	public Color TextColor = Color.White;
	/// <summary>
	/// Multiplies how big the actual font is.
	/// </summary>
	private readonly float FontDrawScale = 1f;
	/// <summary>
	/// Indicates whether the texture needs to be drawn again.
	/// </summary>
	private bool dirty = true;
	/// <summary>
	/// The text to draw.
	/// </summary>
	private string message = string.Empty;

	/// <summary>
	/// Makes a TextBillboard that draws its text into a RenderTarget2D.
	/// </summary>
	/// <param name="argDev">GraphicsDevice to use.</param>
	/// <param name="argFont">Font to draw text with.</param>
	/// <param name="argScale">Font's relative scale.</param>
	/// <param name="argFrame">The resolution of the Texture2D to create.</param>
	/// <param name="argPos">The position of the billboard.</param>
	/// <param name="argWidth">The width of the billboard.</param>
	/// <param name="argHeight">The height of the billboard.</param>
	/// <param name="argNormal">The normal of the billboard.</param>
	/// <param name="offCenter">Passed on to the billboard.</param>
	/// <param name="getFont">Passed on to the billboard.</param>
	public TextBillboard(GraphicsDevice argDev,
		SpriteFont argFont, float argScale,
		Vector2 argFrame, Vector3 argPos,
		float argWidth, float argHeight, Vector3 argNormal, bool offCenter, bool getFont)
		: base(argPos, argWidth, argHeight, argNormal, offCenter, getFont)
	{
		this.SetFont(argFont);
		this.localSpriteBatch = new SpriteBatch(argDev);
		this.frameSize = argFrame;
		// The texture is two pixels larger than the frame on each axis, so the centered text has a
		// margin around it.
		this.SetTexture(this.renderTarget = new RenderTarget2D(argDev, (int)this.frameSize.X + 2, (int)this.frameSize.Y + 2, false, SurfaceFormat.Color, DepthFormat.None));
		// The subsection covers the whole target, so its center is where the text is centered.
		this.subsection = new Rectangle(0, 0, this.renderTarget.Width, this.renderTarget.Height);
		// Set after SetTexture, but Redraw does not read it until the text is drawn, so the order
		// here does not matter.
		this.FontDrawScale = argScale;
	}

	/// <summary>
	/// The font the text is drawn with.
	/// </summary>
	private SpriteFont FontInternal;
	/// <summary>
	/// Used when drawing fonts to RenderTarget2Ds.
	/// </summary>
	private readonly SpriteBatch localSpriteBatch;
	/// <summary>
	/// The RenderTarget2D that serves as this billboard's texture.
	/// </summary>
	private readonly RenderTarget2D renderTarget;
	/// <summary>
	/// Area of the RenderTarget2D to draw into.
	/// </summary>
	private readonly Rectangle subsection;

	/// <summary>
	/// Gets the font.
	/// </summary>
	public SpriteFont GetFont()
	{
		return this.FontInternal;
	}

	/// <summary>
	/// Sets the font.
	/// </summary>
	public void SetFont(SpriteFont value)
	{
		this.FontInternal = value;
		// Get a new texture whenever we have a new font.
		this.dirty = true;
	}

	/// <summary>
	/// Gets the text.
	/// </summary>
	public string GetText()
	{
		return this.message;
	}

	/// <summary>
	/// Sets the text.
	/// </summary>
	public void SetText(string value)
	{
		this.message = value;
		// Get a new texture whenever we have a new text.
		this.dirty = true;
	}

	/// <summary>
	/// Draws the text into the texture, if the font or text changed.
	/// </summary>
	/// <param name="drawToCurrentlyRenderedTargets">Whether to restore the
	/// old render target(s) that were being drawn to.</param>
	public void Redraw(bool drawToCurrentlyRenderedTargets)
	{
		// Don't re-render it unless we just got a new font in.
		// Or message.
		if (!this.dirty) { return; }

		// Store the previously used render target so that we don't change it.
		RenderTargetBinding[] oldTargets = null;
		// GetRenderTargets is called only when the old targets are to be restored.
		if (drawToCurrentlyRenderedTargets)
		{
			oldTargets = this.renderTarget.GraphicsDevice.GetRenderTargets();
		}

		this.renderTarget.GraphicsDevice.SetRenderTarget(this.renderTarget);
		// Transparent clear keeps the billboard see-through wherever there is no text or
		// background.
		this.renderTarget.GraphicsDevice.Clear(Color.Transparent);

		// Write stuff to the texture.
		this.localSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

		if (this.BackgroundTexture != null)
		{
			this.localSpriteBatch.Draw(this.BackgroundTexture, this.subsection, Color.White);
		}

		// The origin is half the measured string, so the text is centered on the target whatever
		// its length.
		this.localSpriteBatch.DrawString(this.GetFont(), this.GetText(),
			new Vector2(this.subsection.Center.X, this.subsection.Center.Y),
			TextColor, 0f, this.FontInternal.MeasureString(this.GetText()) / 2f, this.FontDrawScale,
			SpriteEffects.None, 0f);
		this.localSpriteBatch.End();

		if (drawToCurrentlyRenderedTargets)
		{
			this.renderTarget.GraphicsDevice.SetRenderTargets(oldTargets);
		}
		else
		{
			// Without restore, the back buffer becomes the target again.
			this.renderTarget.GraphicsDevice.SetRenderTarget(null);
		}

		this.dirty = false;
	}
}
