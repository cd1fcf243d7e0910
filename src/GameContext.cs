using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// SKELETON (contract): the screen manager. Adds, updates, draws (in both render passes) and
/// removes screens and hands them input.
/// </summary>
internal sealed class GameContext : DrawableGameComponent
{
    public GameContext(Game game) : base(game) { throw null; }
    public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer) { throw null; }
    public void RemoveScreen(GameScreen screen) { throw null; }
    public int GetScreenCount() { throw null; }
    public void SetFont(SpriteFont font) { throw null; }
    public SpriteFont GetFont() { throw null; }
}
