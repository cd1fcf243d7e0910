using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Contains rendering extensions to draw word-wrapped text.
/// </summary>
public static class TextExtensions
{
    /// <summary>
    /// Draw a String To The Screen With Automatic Word Wrap
    /// </summary>
    public static void DrawWrappedString(this SpriteBatch sprite, SpriteFont font, string text, Rectangle area)
    {
        DrawWrappedString(sprite, font, text, area, TextOptions.Default);
    }

    /// <summary>
    /// Draw a String To The Screen With Automatic Word Wrap
    /// (Extended version)
    /// </summary>
    public static void DrawWrappedString(this SpriteBatch sprite, SpriteFont font, string text, Rectangle area, TextOptions settings)
    {
        // The text is laid out line by line from the top-left corner of the area.
        Vector2 start = new Vector2(area.X, area.Y);
        Vector2 limit = new Vector2(area.Width, area.Height);
        Vector2 dimensions = Vector2.Zero;

        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        // Index of the last space or newline on the current line, used as the break point; -1
        // means the line has none.
        int lastWhite = -1;

        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];

            if (c == ' ' || c == '\n')
                lastWhite = i;

            builder.Append(c);

            // The whole line is measured again after every character, so wider text costs more
            // measuring.
            dimensions = font.MeasureString(builder) * settings.SpriteScale;

            // A line is flushed when it overflows the width or hits a newline. A newline forces
            // the break even when the text is short.
            if (dimensions.X > limit.X || c == '\n')
            {
                // A single word wider than the area is broken just before the character that
                // overflowed.
                if (lastWhite == -1)
                    lastWhite = i - 1;

                // Characters after the break point are dropped here, and the loop index is rewound
                // below so they are laid out again on the next line.
                builder.Remove(builder.Length - (i - lastWhite), i - lastWhite);

                // The trailing space or newline that marked the break is not drawn.
                if (builder[builder.Length - 1] == ' ' || builder[builder.Length - 1] == '\n')
                    builder.Remove(builder.Length - 1, 1);

                dimensions = font.MeasureString(builder) * settings.SpriteScale;

                // The loop's ++i resumes at the character right after the break point.
                i = lastWhite;
                lastWhite = -1;

                Vector2 startExtended = start;

                switch (settings.Alignment)
                {
                    case TextAlignment.Right:
                        startExtended.X = area.Right - dimensions.X;
                        break;
                    case TextAlignment.Center:
                        // Centering uses the area width. For example, an area 200 wide and a line
                        // 80 wide gives an offset of 100 - 40 = 60.
                        startExtended.X += (area.Right - area.X) / 2 - (dimensions.X / 2);
                        break;
                }

                sprite.DrawString(
                    font, builder, startExtended, settings.Color, 0f,
                    Vector2.Zero, settings.SpriteScale, SpriteEffects.None, 0f);

                // After drawing, the builder is emptied for the next line.
                builder.Remove(0, builder.Length);
                // The measured height is already scaled by SpriteScale.
                start.Y += dimensions.Y + settings.VerticalSpacing;

                // With FixedDimensions set, layout stops once the next line would run past the
                // bottom of the area, and the rest of the text is dropped.
                if (settings.FixedDimensions && start.Y + dimensions.Y > limit.Y + area.Y)
                    break;
            }
        }

        // Draws the last line, which has no break after it. It is skipped when it would overflow a
        // fixed-size area.
        if (!settings.FixedDimensions || start.Y + dimensions.Y <= limit.Y + area.Y)
        {
            Vector2 startExtended = start;

            switch (settings.Alignment)
            {
                case TextAlignment.Right:
                    startExtended.X = area.Right - dimensions.X;
                    break;
                case TextAlignment.Center:
                    startExtended.X += (area.Right - area.X) / 2 - (dimensions.X / 2);
                    break;
            }

            sprite.DrawString(
                font, builder, startExtended, settings.Color, 0f,
                Vector2.Zero, settings.SpriteScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Represents all the options that must be dealed with
    /// when calling DrawWrappedString.
    /// </summary>
    public sealed class TextOptions
    {
        /// <summary>
        /// Does the text fit the rect or not?
        /// </summary>
        public bool FixedDimensions { get; set; }

        /// <summary>
        /// Text alignment.
        /// </summary>
        public TextAlignment Alignment { get; set; }

        /// <summary>
        /// Text color.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Vertical spacing.
        /// </summary>
        public int VerticalSpacing { get; set; }

        /// <summary>
        /// Text scale.
        /// </summary>
        public float SpriteScale { get; set; }

        /// <summary>
        /// Creates a new settings object.
        /// </summary>
        /// <param name="fixedDimensions">Does the text fit the rect or not?</param>
        /// <param name="alignment">Text alignment.</param>
        /// <param name="color">Text color.</param>
        /// <param name="vSpacing">Vertical spacing.</param>
        public TextOptions(bool fixedDimensions, TextAlignment alignment, Color color, int vSpacing)
        {
            FixedDimensions = fixedDimensions;
            Alignment = alignment;
            Color = color;
            VerticalSpacing = vSpacing;
            // The scale is not a constructor parameter, so it always starts at 1 and can only be
            // changed through the property.
            SpriteScale = 1f;
        }

        /// <summary>
        /// Creates a new settings object with default values.
        /// </summary>
        public TextOptions()
        {
            FixedDimensions = false;
            Alignment = TextAlignment.Left;
            Color = Color.Black;
            VerticalSpacing = 0;
            SpriteScale = 1f;
        }

        /// <summary>
        /// Default settings object.
        /// </summary>
        public static readonly TextOptions Default = new TextOptions();
    }
}
