using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Displays the score of a level, counting up to it.
/// </summary>
internal sealed class ScoreBillboard : TextBillboard
{
	/// <summary>
	/// The level whose score is shown.
	/// </summary>
	public PinballTable Level;

	/// <summary>
	/// Sets up the billboard at the given place.
	/// </summary>
	/// <param name="graphDevice">GraphicsDevice used to make textures.</param>
	/// <param name="font">Font to use to make textures.</param>
	/// <param name="position">Absolute position.</param>
	public ScoreBillboard(GraphicsDevice graphDevice,
		SpriteFont font,
		Vector3 position) : base(graphDevice, font, font.MeasureString(StringTable.Get(286209414)),
		position, 3f, 1f, Normal, false, true)
	{
		this.Level = null;
	}

	/// <summary>
	/// The normal of the billboard.
	/// </summary>
	private static readonly Vector3 Normal = Vector3.Normalize(new Vector3(0.1f, -0.1f, -1.4f));

	/// <summary>
	/// Says what the score of the level is.
	/// </summary>
	public int GetScore()
	{
		if (this.Level != null)
		{
			return this.Level.GetScore();
		}
		return 0;
	}

	/// <summary>
	/// This is the actual "score" that gets changed over time.
	/// </summary>
	private float displayValue;

	/// <summary>
	/// Gets the score currently displayed.
	/// </summary>
	public float GetDisplayValue()
	{
		return this.displayValue;
	}

	/// <summary>
	/// Sets the score currently displayed.
	/// </summary>
	private void SetDisplayValue(float value)
	{
		this.displayValue = value;
	}

	/// <summary>
	/// Tells me if I haven't had time to draw stuff to a texture yet.
	/// </summary>
	bool neverRefreshed = true;

	/// <summary>
	/// Moves the displayed score towards the real one, and redraws it when it changes.
	/// </summary>
	/// <param name="gameTime">GameTime</param>
	public void AnimateScore(GameTime gameTime)
	{
		// The first time, the text is drawn right away.
		if (this.neverRefreshed)
		{
			this.DoRefresh();
			return;
		}
		// The exact float match works because the overshoot check sets the value to the score
		// itself.
		if (this.GetDisplayValue() == this.GetScore())
		{
			return;
		}

		int shownBefore = (int)this.GetDisplayValue();
		// A minimum step rate of 0.5 keeps the last stretch moving; the rate is 2.25 times the gap
		// per second, so a gap of 100 first moves about 3.75 in a 60 fps frame.
		float gap = Math.Max(0.5f, this.GetScore()
			- this.GetDisplayValue());
		this.SetDisplayValue(this.GetDisplayValue() +
			gap * 2.25f * (float)gameTime.ElapsedGameTime.TotalSeconds);
		// Keeps it from overshooting.
		if ((gap >= 0 && this.GetDisplayValue() >= this.GetScore()) ||
			(gap < 0 && this.GetDisplayValue() < this.GetScore()))
		{
			this.SetDisplayValue(this.GetScore());
		}
		// Text and sound are redrawn only when the shown integer changes, not every frame.
		if ((int)this.GetDisplayValue() != shownBefore)
		{
			// The volume fades with the remaining gap: 0.35 at a gap of 10 or more, down to 0.
			GameHost.PlayRotatingSound(0.5f, 0.35f * MathHelper.Clamp((this.GetScore() - shownBefore) / 10f, 0f, 1f), 0f);
			this.DoRefresh();
		}
	}

	/// <summary>
	/// Change the text to show the displayed score.
	/// </summary>
	private void DoRefresh()
	{
		this.SetText(((int)this.GetDisplayValue()).ToString());
		this.Redraw(false);
		this.neverRefreshed = false;
	}
}
