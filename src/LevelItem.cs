/*
 * Draws the face of one level tile in the stage-select menu: a two-digit slot number, then either
 * the count returned by GetRemaining or, once that reaches zero, the stage name, time limit, one
 * icon per Selector and the best score with its label. The cleared flag is set while drawing, so
 * IsCleared reports false until a face draw has found no remaining count. A static flag records a
 * passed full-version check for every tile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

// ReSharper disable InconsistentNaming

internal sealed class LevelItem : MenuItem
{
    public readonly ScoreEntry Level;
    private readonly Point size;
    private readonly int number;

    /// <summary>
    /// Set to true inside DrawFace when GetRemaining() returns zero or less; ResetCleared is the
    /// only way back to false.
    /// </summary>
    private bool cleared;

    private readonly string numberText;
    private readonly string timeText;

    private int animationStep;

    /// <summary>
    /// Shared by every tile: once a draw finds Guide.IsTrialMode false it turns true, and no tile
    /// checks trial mode again.
    /// </summary>
    private static bool fullVersionChecked = false;
    private static readonly string trialText = "trial".ToUpperInvariant();
    private static readonly Vector2 numberPosition = new Vector2(-1f, -6f);
    private static readonly Vector2 labelPosition = new Vector2(8f, 35f);
    private static readonly Vector2 namePosition = new Vector2(8f, 75f);
    private static readonly Vector2 scorePosition = new Vector2(225f, -5f);
    private static readonly Vector2 timePosition = new Vector2(378f, 70f);
    private static readonly Rectangle selectorArea = new Rectangle(328, 25, 32, 32);
    private static readonly Color trialColor = new Color(0.75f, 0.6f, 0.575f);

    /// <summary>
    /// Finds the level's 1-based slot number, the first slot index at which any of the three slot
    /// arrays holds this entry; the loop stops once number is positive, and if nothing matches
    /// number stays 0. The loop runs up to the first two lengths' sum, and each array is
    /// bounds-checked on its own.
    /// </summary>
    public LevelItem(ScoreEntry level, int index, Point size) : base("Simple Layout" + (index + 1))
    {
        this.size = size;
        this.Level = level;
        for (int slot = 0; this.number <= 0 && slot < ScoreEntry.FirstSlots.Length + ScoreEntry.SecondSlots.Length; slot++)
        {
            if ((slot < ScoreEntry.FirstSlots.Length && ScoreEntry.FirstSlots[slot] == this.Level) ||
                (slot < ScoreEntry.SecondSlots.Length && ScoreEntry.SecondSlots[slot] == this.Level) ||
                (slot < ScoreEntry.ThirdSlots.Length && ScoreEntry.ThirdSlots[slot] == this.Level))
            {
                this.number = slot + 1;
            }
        }
        // Pads to two digits: 7 gives "07", 12 gives "12".
        this.numberText = (this.number < 10 ? "0" : string.Empty) + this.number;
        // Seconds shown as m:ss, e.g. a TimeLimit of 125 gives "2:05".
        this.timeText =
            (this.Level.Stage.TimeLimit / 60) + ":" + (this.Level.Stage.TimeLimit % 60).ToString("00");
    }

    public int GetAnimationStep()
    {
        return this.animationStep;
    }

    private void SetAnimationStep(int value)
    {
        this.animationStep = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetFaceWidth()
    {
        return this.size.X;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override int GetFaceHeight()
    {
        return this.size.Y;
    }

    public bool IsCleared()
    {
        return this.cleared;
    }

    public void ResetCleared()
    {
        this.cleared = false;
    }

    /// <summary>
    /// Re-renders this tile's face through the base class with the given selected state.
    /// </summary>
    public void DrawAt(GameScreen screen, bool selected)
    {
        base.Redraw(screen, selected, false);
    }

    protected override void DrawFace(SpriteBatch spriteBatch, bool selected)
    {
        Color color = selected ? SelectedColor : NormalColor;

        spriteBatch.DrawString(Font, this.numberText, numberPosition, color);

        bool showTrial = false;
        // showTrial is set only when the level is locked, no full-version check has passed yet and
        // Guide reports trial mode; the assignment inside the condition stores the check's result
        // in the static flag.
        if (!this.Level.IsUnlocked() && !fullVersionChecked)
        {
            if (!(fullVersionChecked = !Guide.IsTrialMode))
            {
                showTrial = true;
            }
        }

        // Uncleared tiles show the remaining count at 1.35 scale; the draw that finds it at zero
        // skips that text and switches to the cleared layout below in the same call.
        if (!this.cleared)
        {
            int remaining = this.Level.GetRemaining();
            if (remaining <= 0)
            {
                this.cleared = true;
            }
            else
                spriteBatch.DrawString(Font, remaining.ToString(), labelPosition + Vector2.UnitX * 130f, color, 0f, Vector2.Zero, 1.35f, SpriteEffects.None, 0f);
        }

        if (this.cleared)
        {
            spriteBatch.DrawString(Font, this.Level.Stage.TableName, namePosition, color);

            if (!showTrial)
            {
                spriteBatch.DrawString(Font, this.timeText, timePosition, color, 0f, Vector2.Zero, 1.1f, SpriteEffects.None, 0f);

                foreach (Selector selector in this.Level.Stage.Flippers)
                {
                    // Icon slot starts at X 328, moves 80 right if not left-side and a further 35
                    // (width plus 3) if not right-side: left-only gives 363, right-only 408, both
                    // 328.
                    Rectangle area = selectorArea;
                    if (!selector.isLeftSide)
                    {
                        area.X += 80;
                    }

                    if (!selector.isRightSide)
                    {
                        area.X += area.Width + 3;
                    }

                    // Right-side selectors use icon index target, all others target + 3.
                    spriteBatch.Draw(
                        GameHost.GetStage().Icons[(int)selector.target + (selector.isRightSide ? 0 : 3)],
                        area,
                        null,
                        color);
                }

                if (this.Level.GetScore() > 0)
                {
                    spriteBatch.DrawString(Font, this.Level.GetLabel(), labelPosition, color * 0.6f);
                    spriteBatch.DrawString(Font, this.Level.GetScore().ToString(), scorePosition, color);
                }
            }
        }

        {
            // The trial label is drawn twice around the texture centre, first a black copy shifted
            // 2.2 up and left as a shadow, then the tinted text, both slightly rotated about the
            // string's own centre.
            if (showTrial)
            {
                if (this.cleared)
                {
                    Vector2 center = new Vector2(this.GetTexture().Width / 2, this.GetTexture().Height / 2);
                    Vector2 scale = new Vector2(1.25f, 1.05f);
                    spriteBatch.DrawString(Font, trialText, center - Vector2.One * 2.2f, Color.Black, -0.0585f, Font.MeasureString(trialText) / 2, scale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(Font, trialText, center, trialColor, -0.0585f, Font.MeasureString(trialText) / 2, scale, SpriteEffects.None, 0f);
                }
            }
        }
    }
}
