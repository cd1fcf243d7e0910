using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A menu entry drawn as a textured quad in the 3D scene; its face (text, or what a subclass
/// draws) is rendered into a render target.
/// </summary>
internal class MenuItem
{
    /// <summary>
    /// World units per pixel of the face when the size follows the text.
    /// </summary>
    private const float PixelSize = 1f / 24f;

    /// <summary>
    /// Faces waiting to be rendered outside the render passes.
    /// </summary>
    private static readonly List<MenuItem> pending = new List<MenuItem>();
    private static SpriteBatch spriteBatch;
    /// <summary>
    /// Screens added so far. What a face shows can change while another screen is on top (a
    /// level's score, and with it the unlocked rows, is recorded as its results screen is made),
    /// so every face is rendered again after a screen is added.
    /// </summary>
    private static int screensAdded;

    public SpriteFont Font;
    public Color NormalColor = Color.White;
    public Color SelectedColor = Color.White;
    public event EventHandler<ValueChangedArgs> ValueChanged;

    private string text;
    private Vector2 position;
    private float depth;
    private Vector3 direction = -Vector3.UnitZ;
    // Zero means the size follows the measured text.
    private Vector2 size;
    private float selectionFade;
    private readonly Billboard billboard = new Billboard(Vector3.Zero, 1f, 1f, -Vector3.UnitZ, false, true);
    private RenderTarget2D face;

    // The screen and selection a pending face is rendered for.
    private GameScreen pendingScreen;
    private bool pendingSelected;
    // What the face shows now, to notice changes.
    private bool faceSelected;
    private string faceText;
    private SpriteFont faceFont;
    private Color faceNormal;
    private Color faceSelectedColor;
    private int faceScreensAdded;

    public MenuItem(string text)
    {
        this.text = text;
    }

    public string GetText()
    {
        return this.text;
    }

    public void SetText(string text)
    {
        this.text = text;
    }

    /// <summary>
    /// Sets the text colour, selected or not.
    /// </summary>
    public void SetTextColor(Color color)
    {
        this.NormalColor = color;
        this.SelectedColor = color;
    }

    public Vector2 GetPosition()
    {
        return this.position;
    }

    public void SetPosition(Vector2 position)
    {
        this.position = position;
    }

    public float GetDepth()
    {
        return this.depth;
    }

    public void SetDepth(float depth)
    {
        this.depth = depth;
    }

    /// <summary>
    /// The normal of the quad; the selected item is pushed along it.
    /// </summary>
    public void SetDirection(Vector3 direction)
    {
        this.direction = direction;
    }

    public Vector3 GetOffsetDirection()
    {
        return this.direction;
    }

    public void SetSize(Vector2 size)
    {
        this.size = size;
    }

    /// <summary>
    /// Size in world units; without a set size it follows the text (zero until there is a font).
    /// </summary>
    public Vector2 GetSize()
    {
        if (this.size != Vector2.Zero || this.Font == null)
        {
            return this.size;
        }
        return this.Font.MeasureString(this.text) * PixelSize;
    }

    public float GetHeight()
    {
        return GetSize().Y;
    }

    /// <summary>
    /// 0 when unselected, eases to 1 while selected.
    /// </summary>
    public float GetSelectionFade()
    {
        return this.selectionFade;
    }

    public Texture2D GetTexture()
    {
        return this.face;
    }

    /// <summary>
    /// Width of the face in pixels.
    /// </summary>
    public virtual int GetFaceWidth()
    {
        return Math.Max(1, (int)Math.Ceiling(this.Font.MeasureString(this.text).X));
    }

    /// <summary>
    /// Height of the face in pixels.
    /// </summary>
    public virtual int GetFaceHeight()
    {
        return Math.Max(1, (int)Math.Ceiling(this.Font.MeasureString(this.text).Y));
    }

    protected virtual void DrawFace(SpriteBatch spriteBatch, bool selected)
    {
        spriteBatch.DrawString(this.Font, this.text, Vector2.Zero, selected ? this.SelectedColor : this.NormalColor);
    }

    /// <summary>
    /// Renders the face now; restoreTargets puts the previous render targets back, otherwise the
    /// back buffer is the target afterwards.
    /// </summary>
    public void Redraw(GameScreen screen, bool selected, bool restoreTargets)
    {
        if (this.Font == null)
        {
            return;
        }

        GraphicsDevice device = screen.GetScreenManager().GraphicsDevice;
        if (spriteBatch == null)
        {
            spriteBatch = new SpriteBatch(device);
        }
        if (this.face == null || this.face.Width != GetFaceWidth() || this.face.Height != GetFaceHeight())
        {
            if (this.face != null)
            {
                this.face.Dispose();
            }
            this.face = new RenderTarget2D(device, GetFaceWidth(), GetFaceHeight(), false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        RenderTargetBinding[] oldTargets = restoreTargets ? device.GetRenderTargets() : null;
        device.SetRenderTarget(this.face);
        device.Clear(Color.Transparent);
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        DrawFace(spriteBatch, selected);
        spriteBatch.End();
        if (restoreTargets)
        {
            device.SetRenderTargets(oldTargets);
        }
        else
        {
            device.SetRenderTarget(null);
        }

        this.faceSelected = selected;
        this.faceText = this.text;
        this.faceFont = this.Font;
        this.faceNormal = this.NormalColor;
        this.faceSelectedColor = this.SelectedColor;
        this.faceScreensAdded = screensAdded;
        pending.Remove(this);
    }

    /// <summary>
    /// True when there is no face yet, it no longer shows the text, font or colours, or a screen
    /// was added since it was rendered.
    /// </summary>
    private bool IsStale()
    {
        return this.face == null || this.text != this.faceText || this.Font != this.faceFont ||
            this.NormalColor != this.faceNormal || this.SelectedColor != this.faceSelectedColor ||
            this.faceScreensAdded != screensAdded;
    }

    /// <summary>
    /// GameContext calls it when a screen is added.
    /// </summary>
    public static void OnScreenAdded()
    {
        screensAdded++;
    }

    public void Update(GameScreen screen, bool selected, GameTime gameTime)
    {
        float step = (float)gameTime.ElapsedGameTime.TotalSeconds * 4f;
        this.selectionFade = selected ? Math.Min(this.selectionFade + step, 1f) : Math.Max(this.selectionFade - step, 0f);

        // Update runs outside the render passes, so a changed face is rendered at once.
        if (IsStale() || selected != this.faceSelected)
        {
            Redraw(screen, selected, false);
        }
    }

    public void Draw(GameScreen screen, bool selected, GameTime gameTime)
    {
        if (IsStale())
        {
            // Rendered by DrawAll once both passes are done; switching render targets there
            // costs the frame, so faces are mostly rendered in Update.
            this.pendingScreen = screen;
            this.pendingSelected = selected;
            if (!pending.Contains(this))
            {
                pending.Add(this);
            }
        }
        if (this.face == null)
        {
            return;
        }

        Vector2 size = GetSize();
        this.billboard.SetTexture(this.face);
        this.billboard.SetPosition(new Vector3(this.position, this.depth));
        this.billboard.SetSize(size.X, size.Y);
        this.billboard.SetNormal(this.direction);
        this.billboard.SetAlpha(screen.GetTransitionAlpha());

        Matrix view = Camera.Current.GetView(GameHost.IsFirstEye());
        Matrix projection = Camera.Current.Projection;
        this.billboard.Draw(ref view, ref projection);
    }

    /// <summary>
    /// Raises ValueChanged.
    /// </summary>
    public virtual void HandleInput(PlayerIndex player)
    {
        if (ValueChanged != null)
        {
            ValueChanged(this, new ValueChangedArgs());
        }
    }

    /// <summary>
    /// Renders the faces that changed while drawing; GameHost calls it after both passes.
    /// </summary>
    public static void DrawAll()
    {
        foreach (MenuItem item in pending.ToArray())
        {
            item.Redraw(item.pendingScreen, item.pendingSelected, true);
        }
        pending.Clear();
    }
}

/// <summary>
/// Arguments of MenuItem.ValueChanged.
/// </summary>
internal sealed class ValueChangedArgs : EventArgs
{
}
