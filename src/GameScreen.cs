using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// SKELETON (contract): a screen on the GameContext stack, with its menu list, selection and
/// transition.
/// </summary>
internal class GameScreen
{
    public GameScreen() { throw null; }
    public GameScreen(string title) { throw null; }

    public GameContext GetScreenManager() { throw null; }
    public void SetScreenManager(GameContext manager) { throw null; }
    public PlayerIndex? GetControllingPlayer() { throw null; }
    public void SetControllingPlayer(PlayerIndex? player) { throw null; }
    public ScreenState GetScreenState() { throw null; }
    public float GetTransitionPosition() { throw null; }
    public float GetTransitionAlpha() { throw null; }
    public void SetTransitionOnTime(TimeSpan time) { throw null; }
    public void SetTransitionOffTime(TimeSpan time) { throw null; }
    public void SetPopup(bool popup) { throw null; }
    public bool IsPopup() { throw null; }
    public bool IsExiting() { throw null; }
    public bool IsActive() { throw null; }
    public void ExitScreen() { throw null; }

    public List<MenuItem> GetMenuEntries() { throw null; }
    public int GetSelectedIndex() { throw null; }
    public void SetSelectedIndex(int index) { throw null; }
    protected void SelectorCommand() { throw null; }

    public virtual void LoadContent() { throw null; }
    public virtual void HandleInput(InputState input) { throw null; }
    public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) { throw null; }
    public virtual void Draw2(GameTime gameTime) { throw null; }
    protected virtual void LayoutItems() { throw null; }
    protected virtual void OnConfirm(PlayerIndex player) { throw null; }
    protected virtual void OnItemConfirm(int index, PlayerIndex player) { throw null; }
}
