/*
 * A popup menu of three entries that either closes itself, pushes the main menu screen, or raises
 * a quit flag. GameplayScreen polls that flag through IsQuitChosen after the menu exits. While the
 * menu has focus, it sets the paused presence and holds a fixed camera view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

internal sealed class PauseMenuScreen : TransitionScreen
{
    private bool quitChosen;

    public PauseMenuScreen(SpriteFont font)
    {
        this.SetPopup(true);
        this.GetMenuEntries().Add(new MenuItem(Resources.MenuItem_Continue));
        this.GetMenuEntries().Add(new MenuItem(Resources.MenuItem_Restart));
        this.GetMenuEntries().Add(new MenuItem(Resources.MenuItem_MainMenu));
        foreach (MenuItem item in this.GetMenuEntries())
        {
            item.Font = font;
            item.SetTextColor(Color.Black * 0.8f);
        }
    }

    public bool IsQuitChosen()
    {
        return this.quitChosen;
    }

    private void SetQuitChosen(bool value)
    {
        this.quitChosen = value;
    }

    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        GameHost.GetCoinSound().Play();
        // The last entry is found by Count - 1, so it stays the quitting entry even if entries are
        // added. It sets the flag before exiting so the gameplay screen sees it.
        if (index == this.GetMenuEntries().Count - 1)
        {
            this.SetQuitChosen(true);
            this.ExitScreen();
        }
        else if (index == 1)
        {
            MainMenuScreen.Instance.SetOptionalEntryVisible(false);
            // Adds the main menu screen only when its state is not Active, so it is not pushed twice.
            if (MainMenuScreen.Instance.GetScreenState() != ScreenState.Active)
                this.GetScreenManager().AddScreen(MainMenuScreen.Instance, player);
        }
        else
        {
            this.ExitScreen();
        }
        base.OnItemConfirm(index, player);
    }

    protected override void OnConfirm(PlayerIndex player)
    {
        // The selection resets to the first entry before the base confirm handling runs.
        this.SetSelectedIndex(0);
        base.OnConfirm(player);
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!otherScreenHasFocus && !base.IsExiting())
        {
            GameHost.presenceMode = GamerPresenceMode.Paused;
            // The gameplay Update skips its own LookAt while this menu has focus, so this fixed
            // view holds for as long as the menu is open.
            Camera.Current.LookAt(new Vector3(-1.0f, 1.0f, -20.0f), Vector3.UnitZ * -6.0f);
        }
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }
}
