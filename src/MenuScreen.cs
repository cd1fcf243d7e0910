/*
 * Shows a score-sharing menu: a text banner on a translucent dark panel, plus one shared menu
 * option, with the camera held on a fixed view. Building the screen calls
 * CanMessageSignedInFriends, which may open the compose-message guide. Its result picks both the
 * banner text and whether Update polls SelectorCommand. While the screen transitions, Update lifts
 * the banner above ButtonPosition, and Draw2 renders it with the camera's view for the current eye
 * and the projection saved at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

sealed class MenuScreen : TransitionScreen {
    private readonly TextBillboard m_Banner;
    /// <summary>
    /// This field is static, so every instance shares the projection taken by the latest
    /// constructor.
    /// </summary>
    static Matrix ProjectionView;

    private readonly bool m_CanUseSignedInFriends;

    public MenuScreen(GameContext game, PlayerIndex controller, int slot, string friendFilter) {

        Texture2D black = new Texture2D(game.GraphicsDevice, 1, 1);

        // This is one nearly black pixel. Multiplying the color by 0.35 scales all its channels,
        // alpha included, so the panel is drawn partly see-through.
        black.SetData(new[] { Color.Lerp(Color.White, Color.Black, 0.91f) * 0.35f });
        SpriteFont defaultFont = game.GetFont();

        // Padding for the banner: the measured text size gets 10 added to its width and 0.5 taken
        // from its height.
        Vector2 offset = Vector2.UnitX * 10f + Vector2.UnitY * (-1f / 2f);
        float scale = 0.8f;
        // This call can already open the compose-message guide, so constructing the screen has
        // that side effect.
        m_CanUseSignedInFriends = CanMessageSignedInFriends(controller, slot, friendFilter);
        // The banner names the gamer with the level's score, or the sum of the level scores
        // without a slot.
        string text = m_CanUseSignedInFriends ? String.Format(s_EmailFriendsHighScoreMessage, SignedInGamer.SignedInGamers[controller].Gamertag,
            slot < 0 ? ScoreEntry.FirstSlots.Sum(e => e.GetScore()) : SaveSlotScreen.GetGamerScore(slot, SignedInGamer.SignedInGamers[controller])) : s_NoNetworkHighScoreMessage;
        m_Banner = new TextBillboard(game.GraphicsDevice, defaultFont, scale,
                                     defaultFont.MeasureString(text) * scale + offset,
                                     Vector3.UnitX * 1000f, 14f, 2.1f,
                                     -Vector3.UnitZ - Vector3.UnitX * 0.025f, false, true);
        m_Banner.SetText(text);
        m_Banner.BackgroundTexture = black;
        m_Banner.Redraw(false);

        // The options are static, so they are only created once.
        if (s_InputOptions[0] == null) {
            for (int i = 0; i < s_InputOptions.Length; i++) {
                s_InputOptions[i] = new MenuItem("Computer is Always Right.");
                s_InputOptions[i].Font = defaultFont;
                s_InputOptions[i].SetTextColor(Color.Black * 0.8f);
            }
        }

        // Every time this screen is created, take the camera's current projection.
        ProjectionView = Camera.Current.Projection;

        for (int i = 0; i < s_InputOptions.Length; i++) {
            GetMenuEntries().Add(s_InputOptions[i]);
        }

    }

    private static readonly string s_NoNetworkHighScoreMessage = "Well, there, uh..AP, MODE. Amazng Performance" +
        " Mode. Nawh, thnk about it. There's a high score for ye." +
        " " +
        ".mrf- sm xa . f  d g " +
        "" +
        "Follow the looking through the itant steps to recvoer the Game over the white and" +
        " the Gam awesp ed API from, uter voer th ia under every in device shovels. Once yvou have.. better?" +
        "";

    private static readonly string s_EmailFriendsHighScoreMessage = "{0} finished the game with a score of {1}! Would you like to send this to your friends?";

    private static readonly string s_NotSignedInMessage = String.Empty;

    private static readonly string s_SlotScoreMessage = String.Empty;

    private static readonly Vector3 ButtonPosition = new Vector3(0.075f, 8f, -6.5f);

    private static readonly MenuItem[] s_InputOptions = new MenuItem[1];

    /// <summary>
    /// Returns true only when the controller's gamer is signed in and the guide call completes
    /// without an exception. Any exception, from the friend lookup, the score lookup or the Guide
    /// call, is swallowed and yields false. With a slot below 0, the friends are fetched with a
    /// null filter. Otherwise friendFilter is used, or Constants.GAMERSCORE_REQUEST_KEY when
    /// friendFilter is null or empty.
    /// </summary>
    private bool CanMessageSignedInFriends(PlayerIndex controller, int slot, string friendFilter) {
        try {
            SignedInGamer gamer = SignedInGamer.SignedInGamers[controller];
            if (gamer == null) return false;

            // Without a slot the message names no score.
            if (slot < 0) {
                List<FriendGamer> gamerList = GameHost.GetFilteredFriends(gamer, null);
                Gamer[] gamers = new Gamer[gamerList.Count];
                for (int i = 0; i < gamers.Length; i++) {
                    gamers[i] = gamerList[i];
                }

                Guide.ShowComposeMessage(controller, s_NotSignedInMessage, gamers);
            }
            else {
                int score = SaveSlotScreen.GetGamerScore(slot, gamer);
                string stageName = ScoreEntry.FirstSlots[slot].Stage.TableName;

                List<FriendGamer> gamerList = GameHost.GetFilteredFriends(gamer,
                    String.IsNullOrEmpty(friendFilter) ? Constants.GAMERSCORE_REQUEST_KEY : friendFilter);
                Gamer[] gamers = new Gamer[gamerList.Count];
                for (int i = 0; i < gamers.Length; i++) {
                    gamers[i] = gamerList[i];
                }
                
                // The slot is passed one-based, as slot + 1, alongside the score and the stage's
                // table name.
                Guide.ShowComposeMessage(controller, String.Format(s_SlotScoreMessage, score,
                    slot + 1, stageName), gamers);
            }



            return true;
        }
        catch (Exception) {
        }
        return false;
    }

    protected override void OnItemConfirm(int choice, PlayerIndex controller) {
        OnConfirm(controller);
        base.OnItemConfirm(choice, controller);
    }

    public override void Update(GameTime gameTime, bool otherActive, bool covered) {

        if (!IsExiting()) {
            Camera.Current.LookAt(new Vector3(-1f, 6f, -20.1f), new Vector3(0, 6.1f, -6));
            // Menu input is polled only while the guide is closed, and only when the compose
            // message could be opened.
            if (m_CanUseSignedInFriends && !Guide.IsVisible)
                SelectorCommand();
        }

        // The second test moves the banner once more after the transition ends, so it settles
        // exactly at ButtonPosition. The lift grows with the square of the transition position: at
        // 0.5 the banner sits 12 * 0.25 = 3 units above, and at 1 it sits 12 units above.
        if (GetTransitionPosition() != 0 || m_Banner.GetPosition() != ButtonPosition) {
            m_Banner.SetPosition(ButtonPosition + Vector3.UnitY * 12 * GetTransitionPosition() * GetTransitionPosition());
        }

        base.Update(gameTime, otherActive, covered);
    }
    
    public override void Draw2(GameTime gameTime) {

        Matrix transformMatrix = Camera.Current.GetView(GameHost.IsFirstEye());
        m_Banner.Draw(ref transformMatrix, ref ProjectionView);
        base.Draw2(gameTime);
    }
    protected override void LayoutItems() {
        base.LayoutItems();
        for (int i = 0; i < GetMenuEntries().Count; i++ ) {
            // Keeps each item's X and stacks the items downward from Y = 6 in steps of 2, giving
            // 6, 4, 2 and so on.
            GetMenuEntries()[i].SetPosition(new Vector2(GetMenuEntries()[i].GetPosition().X, 6 - i * 2));
        }
    }
}
