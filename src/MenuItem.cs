using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// SKELETON (contract): a menu entry drawn as a textured quad in the 3D scene; its face (text, or
/// what a subclass draws) is rendered into a render target.
/// </summary>
internal class MenuItem
{
    public SpriteFont Font;
    public Color NormalColor;
    public Color SelectedColor;
    public event EventHandler<ValueChangedArgs> ValueChanged;

    public MenuItem(string text) { throw null; }

    public string GetText() { throw null; }
    public void SetText(string text) { throw null; }
    public void SetTextColor(Color color) { throw null; }
    public Vector2 NormalPosition() { throw null; }
    public void SetPosition(Vector2 position) { throw null; }
    public float GetDepth() { throw null; }
    public void SetDepth(float depth) { throw null; }
    public void SetDirection(Vector3 direction) { throw null; }
    public Vector3 GetOffsetDirection() { throw null; }
    public void SetSize(Vector2 size) { throw null; }
    public Vector2 GetSize() { throw null; }
    public float GetHeight() { throw null; }
    public float GetSelectionFade() { throw null; }
    public Texture2D GetTexture() { throw null; }

    public virtual int GridX() { throw null; }
    public virtual int GridY() { throw null; }
    protected virtual void DrawFace(SpriteBatch spriteBatch, bool selected) { throw null; }
    public void Redraw(GameScreen screen, bool selected, bool restoreTargets) { throw null; }
    public void Update(GameScreen screen, bool selected, GameTime gameTime) { throw null; }
    public void Draw(GameScreen screen, bool selected, GameTime gameTime) { throw null; }
    public virtual void HandleInput(PlayerIndex player) { throw null; }
    public static void DrawAll() { throw null; }
}

/// <summary>
/// SKELETON (contract): arguments of MenuItem.ValueChanged.
/// </summary>
internal sealed class ValueChangedArgs : EventArgs
{
}
