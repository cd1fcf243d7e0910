/*
 * Opens a 1280x720 game window that shows one text, wrapped to 90 characters per row, in black on
 * white, using a font loaded from the content folder.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class TextGame : Microsoft.Xna.Framework.Game {
    private const int CHARS_PER_ROW = 90;

    private readonly string m_Text = null;
    private SpriteFont m_Font;
    private SpriteBatch m_SpriteBatch;

    public TextGame(string text) {
        m_Text = text;

        int i = 0;
        // i marks the start of the current row. Once fewer than 90 characters remain, the loop
        // ends. A newline within the next 90 characters starts the next row just after it.
        // Otherwise a line break is inserted 90 characters on, without regard for words. i++ skips
        // the first inserted character; if the break has a second one, the next pass finds it as
        // the '\n' and steps past it.
        while (i < m_Text.Length) {
            int j = m_Text.IndexOf('\n', i);

            if (m_Text.Length - i < CHARS_PER_ROW) {
                i += CHARS_PER_ROW;
            } else if (j - i <= CHARS_PER_ROW && j >= 0) {
                i = j + 1;
            } else {
                i += CHARS_PER_ROW;
                m_Text = m_Text.Insert(i++, Environment.NewLine);
            }

        }

        GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
        graphics.PreferredBackBufferWidth = 1280;
        graphics.PreferredBackBufferHeight = 720;
        Content.RootDirectory = ("Content");
    }

    protected override void LoadContent() {
        m_SpriteBatch = new SpriteBatch(GraphicsDevice);
        m_Font = Content.Load<SpriteFont>(@"Options\manaspc");
        base.LoadContent();
    }

    protected override void Draw(GameTime gameTime) {
        // The text is black, so the report is drawn on white.
        GraphicsDevice.Clear(Color.White);
        if (m_SpriteBatch != null) {
            m_SpriteBatch.Begin();
            m_SpriteBatch.DrawString(m_Font, m_Text, new Vector2(20, 30), Color.Black,
                                     0f, Vector2.Zero, 0.99f, SpriteEffects.None, 0f);
            m_SpriteBatch.End();
        }
        base.Draw(gameTime);
    }
}
