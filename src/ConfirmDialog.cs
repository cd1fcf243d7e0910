/*
 * Shows a popup with a yes and a no entry and, while it has the focus and is not exiting, turns
 * the shared camera to a fixed view. Any confirm plays the coin sound and closes the dialog; only
 * entry 0 runs the action.
 */
using System;
using Microsoft.Xna.Framework;

/// <summary>
/// Asks for confirmation; confirming runs the action, cancelling only closes the dialog.
/// </summary>
internal class ConfirmDialog : TransitionScreen
{
    private readonly Action onConfirm;

    public ConfirmDialog(Action onConfirm)
    {
        this.onConfirm = onConfirm;
        SetPopup(true);
        GetMenuEntries().Add(new MenuItem("yes"));
        GetMenuEntries().Add(new MenuItem("no"));
    }

    public override void LoadContent()
    {
        foreach (MenuItem item in GetMenuEntries())
        {
            item.Font = GetScreenManager().GetFont();
            item.SetTextColor(Color.Black * 0.8f);
        }
        base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!otherScreenHasFocus && !IsExiting())
        {
            // LookAt ignores a repeat of the same end, so calling this on every update starts the
            // move only once.
            Camera.Current.LookAt(new Vector3(-1.0f, 1.0f, -20.0f), Vector3.UnitZ * -6.0f);
        }
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        GameHost.GetCoinSound().Play();
        // Item 0 confirms; every item closes the dialog.
        if (index == 0)
        {
            this.onConfirm();
        }
        ExitScreen();
        base.OnItemConfirm(index, player);
    }
}
