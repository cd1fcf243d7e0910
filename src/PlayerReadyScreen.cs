/*
 * Lets a second controller join before gameplay starts, showing a header, a background and a
 * status panel with one line for each of the four pads. The first instance creates these
 * billboards and stores them in static fields, so later instances reuse them. Update rebuilds the
 * status text each frame and redraws the panel only when the text changes. HandleInput lets any
 * non-controlling pad join with confirm and leave with cancel. Once a second player has joined,
 * confirm from the controlling pad opens a GameplayScreen carrying the entry and that player.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Waits for a second controller to join before the game starts.
/// </summary>
internal sealed class PlayerReadyScreen : TransitionScreen
{
    /// <summary>
    /// Not used by this screen except to hand it on to the GameplayScreen created in OnItemConfirm.
    /// </summary>
    private readonly ScoreEntry entry;
    /// <summary>
    /// Null while the second seat is open; set by the first non-controlling pad that presses
    /// confirm.
    /// </summary>
    private PlayerIndex? secondPlayer = null;
    /// <summary>
    /// Reused by BuildStatusText on every call instead of building a new StringBuilder each frame.
    /// </summary>
    private StringBuilder statusBuilder = new StringBuilder(10);

    public PlayerReadyScreen(GameContext screenManager, ScoreEntry entry)
    {
        this.entry = entry;
        GetMenuEntries().Add(new MenuItem(StringTable.Get(286208920)));

        // Only the first instance builds the shared billboards, so the fonts and textures are
        // loaded once and later screens draw the same objects.
        if (headerText == null)
        {
            SpriteFont headerFont = screenManager.Game.Content.Load<SpriteFont>(StringTable.Get(286211744));
            SpriteFont statusFont = screenManager.Game.Content.Load<SpriteFont>(StringTable.Get(286208869));
            // Widens the status font's line spacing by 13 percent with truncation, e.g. 20 becomes
            // 22 (22.6 truncated).
            statusFont.LineSpacing = (int)(statusFont.LineSpacing * 1.13f);
            Texture2D backgroundTexture = screenManager.Game.Content.Load<Texture2D>(StringTable.Get(286208885));
            Texture2D panelTexture = screenManager.Game.Content.Load<Texture2D>(StringTable.Get(286208839));

            headerText = new TextBillboard(screenManager.GraphicsDevice, headerFont, headerFont.MeasureString(StringTable.Get(286208863)), new Vector3(0f, 2.75f, -2.3f), 8f, 1.5f, -Vector3.UnitZ, false, true);
            headerText.SetText(StringTable.Get(286208863));
            headerText.Redraw(false);

            background = new Billboard(Vector3.UnitZ * 0.2f, 10f, 5f, -Vector3.UnitZ, false, true);
            background.SetTexture(backgroundTexture);

            // The text area is 1.75 times the panel texture's pixel size, e.g. a 256x128 panel
            // gives 448x224.
            statusText = new TextBillboard(screenManager.GraphicsDevice, statusFont, 1.75f * new Vector2(panelTexture.Width, panelTexture.Height), Vector3.UnitX * -0.025f, 10f, 5f, -Vector3.UnitZ, false, true);
            statusText.BackgroundTexture = panelTexture;
        }

        GameHost.presenceMode = GamerPresenceMode.AtMenu;
    }

    private static readonly string linePrefix = StringTable.Get(286208824);
    private static TextBillboard headerText = null;
    private static Billboard background = null;
    private static TextBillboard statusText = null;

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        string status = null;
        // Strings are compared by value, so the costly Redraw runs only on frames where the text
        // actually changed.
        if (statusText.GetText() != (status = BuildStatusText()))
        {
            statusText.SetText(status);
            statusText.Redraw(false);
        }

        // The camera is held in place only while the screen is not exiting, leaving it free to
        // move during the exit transition.
        if (!IsExiting())
        {
            Camera.Current.LookAt(Vector3.UnitZ * -16f, Vector3.Zero);
        }

        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw2(GameTime gameTime)
    {
        Matrix view;
        Matrix projection = Camera.Current.Projection;
        Camera.Current.GetView(GameHost.IsFirstEye(), out view);

        // All three billboards get the same alpha so they fade in and out together.
        float alpha = GetTransitionAlpha();
        statusText.SetAlpha(alpha);
        headerText.SetAlpha(alpha);
        background.SetAlpha(alpha);

        // The background is drawn first, then the status panel, then the header.
        background.Draw(ref view, ref projection);
        statusText.Draw(ref view, ref projection);
        headerText.Draw(ref view, ref projection);
    }

    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        // Confirm does nothing until a second player has joined, and then only the controlling
        // pad's confirm starts the game.
        if (secondPlayer.HasValue)
        {
            if (player == GetControllingPlayer())
            {
                GameplayScreen gameplay = new GameplayScreen(entry);
                gameplay.secondPlayer = secondPlayer;
                // The gameplay screen is added under the same controlling player before this
                // screen exits.
                GetScreenManager().AddScreen(gameplay, GetControllingPlayer());
                ExitScreen();
                base.OnItemConfirm(index, player);
            }
        }
    }

    public override void HandleInput(InputState input)
    {
        PlayerIndex player, source;
        for (int i = 0; i < 4; i++)
        {
            player = (PlayerIndex)i;
            // Uses .Value, so a controlling player must already be set on this screen.
            if (player == GetControllingPlayer().Value)
            {
                if (input.IsConfirmPressed(player, out source))
                {
                    OnItemConfirm(0, source);
                }
                if (input.IsCancelPressed(player, out source))
                {
                    // A cancel from the controlling pad is passed to OnConfirm with the pad that
                    // pressed it.
                    OnConfirm(source);
                }
            }
            else
            {
                // The first pad to join keeps the seat; confirms from other pads are ignored while
                // it is held.
                if (input.IsConfirmPressed(player, out source) && !secondPlayer.HasValue)
                {
                    secondPlayer = player;
                }
                // Only the pad that joined can give the seat up again.
                if (input.IsCancelPressed(player, out source) && secondPlayer.HasValue && player == secondPlayer.Value)
                {
                    secondPlayer = null;
                }
            }
        }
    }

    private string BuildStatusText()
    {
        statusBuilder.Length = 0;
        for (int i = 0; i < 4; i++)
        {
            // Each line starts with the prefix and the 1-based pad label, e.g. index 2 gives
            // "P3:".
            statusBuilder.Append(linePrefix).Append('P').Append(i + 1).Append(':');
            if (GetControllingPlayer() != (PlayerIndex)i)
            {
                // Checked in order: the joined pad first, even if it is disconnected, then
                // disconnected pads, then a message that depends on whether the seat is still
                // open.
                statusBuilder.Append((PlayerIndex)i == secondPlayer
                    ? StringTable.Get(286209266)
                    : !GamePad.GetState((PlayerIndex)i).IsConnected
                        ? StringTable.Get(286208798)
                        : !secondPlayer.HasValue
                            ? StringTable.Get(286208785)
                            : StringTable.Get(286208775));
            }
            else
            {
                // Once someone has joined, the controlling pad's line uses the same table entry
                // that connected pads show while no one has joined.
                statusBuilder.Append(secondPlayer.HasValue ? StringTable.Get(286208785) : StringTable.Get(286209217));
            }
            // No newline after the fourth line, so the text is exactly four lines.
            if (i < 3)
            {
                statusBuilder.Append('\n');
            }
        }
        return statusBuilder.ToString();
    }
}
