using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The screen manager. Adds, updates, draws (in both render passes) and removes screens and hands
/// the top screen the input.
/// </summary>
internal sealed class GameContext : DrawableGameComponent
{
    private readonly List<GameScreen> screens = new List<GameScreen>();
    private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();
    private readonly InputState input = new InputState();
    private SpriteFont font;
    private bool isLoaded;

    public GameContext(Game game) : base(game)
    {
    }

    protected override void LoadContent()
    {
        base.LoadContent();
        this.isLoaded = true;

        foreach (GameScreen screen in this.screens)
        {
            screen.LoadContent();
        }
    }

    /// <summary>
    /// Puts a screen on top of the stack; a screen added again transitions on again.
    /// </summary>
    public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
    {
        this.screens.Remove(screen);
        screen.OnAdded(this, controllingPlayer);

        if (this.isLoaded)
        {
            screen.LoadContent();
        }

        this.screens.Add(screen);
        MenuItem.OnScreenAdded();
    }

    public void RemoveScreen(GameScreen screen)
    {
        this.screens.Remove(screen);
        this.screensToUpdate.Remove(screen);
    }

    public int GetScreenCount()
    {
        return this.screens.Count;
    }

    public void SetFont(SpriteFont font)
    {
        this.font = font;
    }

    public SpriteFont GetFont()
    {
        return this.font;
    }

    public override void Update(GameTime gameTime)
    {
        this.input.Update();

        this.screensToUpdate.Clear();
        this.screensToUpdate.AddRange(this.screens);

        bool otherScreenHasFocus = false;
        bool coveredByOtherScreen = false;

        // From the top down: only the topmost screen that is on gets the input.
        while (this.screensToUpdate.Count > 0)
        {
            GameScreen screen = this.screensToUpdate[this.screensToUpdate.Count - 1];
            this.screensToUpdate.RemoveAt(this.screensToUpdate.Count - 1);

            screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (screen.GetScreenState() == ScreenState.TransitionOn || screen.GetScreenState() == ScreenState.Active)
            {
                if (!otherScreenHasFocus)
                {
                    screen.HandleInput(this.input);
                    otherScreenHasFocus = true;
                }

                if (!screen.IsPopup())
                {
                    coveredByOtherScreen = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs in both render passes. Screens draw without a depth test, so what is drawn later
    /// covers what was drawn earlier.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
        DepthStencilState depthState = GraphicsDevice.DepthStencilState;
        BlendState blendState = GraphicsDevice.BlendState;
        GraphicsDevice.DepthStencilState = DepthStencilState.None;
        GraphicsDevice.BlendState = BlendState.AlphaBlend;

        foreach (GameScreen screen in this.screens.ToArray())
        {
            if (screen.GetScreenState() != ScreenState.Hidden)
            {
                screen.Draw2(gameTime);
            }
        }

        GraphicsDevice.DepthStencilState = depthState;
        GraphicsDevice.BlendState = blendState;
    }
}
