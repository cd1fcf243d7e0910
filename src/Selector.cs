/*
 * Describes one entry of the table's Flippers list: its side flags, scale, depth, its current and
 * original Expression, and an offset computed from the board size. The constructor computes offset
 * once and copies it into anchor. Offset stays public and mutable, while anchor is readonly and
 * keeps the starting value.
 */
using Microsoft.Xna.Framework;

/// <summary>
/// Offsets follow from the board size. For example, a board 2 wide and 1 high with both sides
/// set gives (1.5, 0.9).
/// </summary>
internal sealed class Selector
{
    /// <summary>
    /// These initial values are always replaced by the constructor arguments.
    /// </summary>
    public float scale = 0.85f,
        depth = 4.55f;
    public readonly bool isRightSide = true, isLeftSide = true;
    public Vector2 offset = Vector2.Zero;

    public Expression target;
    public readonly Expression origin;
    public readonly Vector2 anchor;

    public Selector(bool leftSide, bool rightSide, Expression expression, int boardWidth, int boardHeight, float initialScale, float initialDepth)
    {
        this.isRightSide = rightSide;
        this.isLeftSide = leftSide;
        this.origin = this.target = expression;
        // Another example: a board 4 wide and 2 high gives (1, 1.65) with only the left flag set,
        // and (1, 0.35) with neither flag set.
        this.offset = new Vector2(boardWidth / 4.0f, boardHeight / 4.0f);
        if (rightSide)
        {
            this.offset.X *= 3.0f;
        }
        if (leftSide)
        {
            this.offset.Y *= 3.0f;
            this.offset.Y += 0.15f;
        }
        else
        {
            this.offset.Y -= 0.15f;
        }
        this.anchor = this.offset;
        this.scale = initialScale;
        this.depth = initialDepth;
    }
}
