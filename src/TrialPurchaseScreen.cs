/*
 * Shows one picture and a single back item. While the screen has focus and isn't exiting, each
 * update re-aims the camera at a fixed point, and confirming the item plays the coin sound and
 * exits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The upsell screen shown in trial mode: the upsell picture and an item to go back. Nothing here
/// ends trial mode.
/// </summary>
internal sealed class TrialPurchaseScreen : TransitionScreen
{
    private readonly Billboard upsell = new Billboard(new Vector3(0f, 5.5f, -1.3f), 5f, 2.5f, -Vector3.UnitZ, false, true);

    public TrialPurchaseScreen(GameContext context)
    {
        this.upsell.SetTexture(context.Game.Content.Load<Texture2D>(StringTable.Get(286207518)));

        MenuItem back = new MenuItem("back");
        back.Font = context.GetFont();
        back.SetTextColor(Color.Black * 0.8f);
        GetMenuEntries().Add(back);
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // A focused screen on top, or this screen's own exit, stops the re-aiming, so the camera
        // stays wherever other code puts it.
        if (!otherScreenHasFocus && !IsExiting())
        {
            Camera.Current.LookAt(new Vector3(-1.0f, 1.0f, -20.0f), Vector3.UnitZ * -6.0f);
        }
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw2(GameTime gameTime)
    {
        Matrix view = Camera.Current.GetView(GameHost.IsFirstEye());
        Matrix projection = Camera.Current.Projection;
        // Alpha follows the transition, so the picture fades in and out with the screen.
        this.upsell.SetAlpha(GetTransitionAlpha());
        this.upsell.Draw(ref view, ref projection);

        base.Draw2(gameTime);
    }

    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        GameHost.GetCoinSound().Play();
        ExitScreen();
        base.OnItemConfirm(index, player);
    }
}
