using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// A screen on the GameContext stack, with its menu list, selection and transition.
/// </summary>
internal class GameScreen
{
    private readonly List<MenuItem> menuEntries = new List<MenuItem>();
    private int selectedIndex;
    private GameContext screenManager;
    private PlayerIndex? controllingPlayer;
    private ScreenState screenState = ScreenState.TransitionOn;
    private TimeSpan transitionOnTime = TimeSpan.Zero;
    private TimeSpan transitionOffTime = TimeSpan.Zero;
    // 1 is fully off, 0 fully on.
    private float transitionPosition = 1f;
    private bool isPopup;
    private bool isExiting;
    private bool otherScreenHasFocus;

    public GameScreen()
    {
    }

    public GameScreen(string title)
        : this()
    {
    }

    public GameContext GetScreenManager()
    {
        return this.screenManager;
    }

    public void SetScreenManager(GameContext manager)
    {
        this.screenManager = manager;
    }

    public PlayerIndex? GetControllingPlayer()
    {
        return this.controllingPlayer;
    }

    public ScreenState GetScreenState()
    {
        return this.screenState;
    }

    /// <summary>
    /// Runs from 1 (off) to 0 (fully on).
    /// </summary>
    public float GetTransitionPosition()
    {
        return this.transitionPosition;
    }

    public float GetTransitionAlpha()
    {
        return 1f - this.transitionPosition;
    }

    public void SetTransitionOnTime(TimeSpan time)
    {
        this.transitionOnTime = time;
    }

    public void SetTransitionOffTime(TimeSpan time)
    {
        this.transitionOffTime = time;
    }

    /// <summary>
    /// A popup does not cover the screens below it.
    /// </summary>
    public void SetPopup(bool popup)
    {
        this.isPopup = popup;
    }

    public bool IsPopup()
    {
        return this.isPopup;
    }

    public bool IsExiting()
    {
        return this.isExiting;
    }

    /// <summary>
    /// True while this screen has the focus and is on or coming on.
    /// </summary>
    public bool IsActive()
    {
        return !this.otherScreenHasFocus &&
            (this.screenState == ScreenState.TransitionOn || this.screenState == ScreenState.Active);
    }

    /// <summary>
    /// Transitions the screen off; the manager removes it when that is done.
    /// </summary>
    public void ExitScreen()
    {
        if (this.transitionOffTime == TimeSpan.Zero)
        {
            this.screenManager.RemoveScreen(this);
        }
        else
        {
            this.isExiting = true;
        }
    }

    /// <summary>
    /// Called by the manager when the screen is put on the stack, also when it comes back.
    /// </summary>
    internal void OnAdded(GameContext manager, PlayerIndex? player)
    {
        this.screenManager = manager;
        this.controllingPlayer = player;
        this.isExiting = false;
        this.screenState = ScreenState.TransitionOn;
    }

    public List<MenuItem> GetMenuEntries()
    {
        return this.menuEntries;
    }

    public int GetSelectedIndex()
    {
        return this.selectedIndex;
    }

    public void SetSelectedIndex(int index)
    {
        this.selectedIndex = index;
    }

    /// <summary>
    /// Confirms the selected entry.
    /// </summary>
    protected void SelectorCommand()
    {
        OnItemConfirm(this.selectedIndex, this.controllingPlayer ?? PlayerIndex.One);
    }

    public virtual void LoadContent()
    {
    }

    /// <summary>
    /// Up/down move the selection (wrapping), confirm runs the selected entry, cancel leaves. A
    /// screen without entries takes no menu input.
    /// </summary>
    public virtual void HandleInput(InputState input)
    {
        if (this.menuEntries.Count < 1)
        {
            return;
        }

        PlayerIndex player;
        if (input.IsUpPressed(this.controllingPlayer))
        {
            this.selectedIndex = this.selectedIndex > 0 ? this.selectedIndex - 1 : this.menuEntries.Count - 1;
        }
        if (input.IsDownPressed(this.controllingPlayer))
        {
            this.selectedIndex = this.selectedIndex < this.menuEntries.Count - 1 ? this.selectedIndex + 1 : 0;
        }

        if (input.IsConfirmPressed(this.controllingPlayer, out player))
        {
            OnItemConfirm(this.selectedIndex, player);
        }
        else if (input.IsCancelPressed(this.controllingPlayer, out player))
        {
            OnConfirm(player);
        }
    }

    public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        this.otherScreenHasFocus = otherScreenHasFocus;

        if (this.isExiting)
        {
            this.screenState = ScreenState.TransitionOff;
            if (!UpdateTransition(gameTime, this.transitionOffTime, 1))
            {
                this.screenManager.RemoveScreen(this);
            }
        }
        else if (coveredByOtherScreen)
        {
            this.screenState = UpdateTransition(gameTime, this.transitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
        }
        else
        {
            this.screenState = UpdateTransition(gameTime, this.transitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
        }

        for (int i = 0; i < this.menuEntries.Count; i++)
        {
            this.menuEntries[i].Update(this, i == this.selectedIndex, gameTime);
        }
    }

    /// <summary>
    /// Moves the transition position; false once it reached its end.
    /// </summary>
    private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
    {
        float delta = time == TimeSpan.Zero ? 1f : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
        this.transitionPosition += delta * direction;

        if ((direction < 0 && this.transitionPosition <= 0f) || (direction > 0 && this.transitionPosition >= 1f))
        {
            this.transitionPosition = MathHelper.Clamp(this.transitionPosition, 0f, 1f);
            return false;
        }
        return true;
    }

    public virtual void Draw2(GameTime gameTime)
    {
    }

    protected virtual void LayoutItems()
    {
    }

    /// <summary>
    /// Cancel: leaves the screen.
    /// </summary>
    protected virtual void OnConfirm(PlayerIndex player)
    {
        ExitScreen();
    }

    protected virtual void OnItemConfirm(int index, PlayerIndex player)
    {
        this.menuEntries[index].HandleInput(player);
    }
}
