/*
 * Runs the title screen in two phases. First comes a timed intro that fades in a logo and flies
 * the camera along a fixed path. Then comes a 3D menu with two item sets, scrolling tutorial text,
 * a trial-only billboard and a free-look camera. introRemaining picks the phase: while it is above
 * zero, Update animates the logo and camera and Draw2 draws them; once it reaches zero,
 * HandleInput takes menu input and ScrollLines moves the text. showIntro picks which set
 * RefreshItems puts into the menu entries, and levelsFade, stepped in LayoutItems, crossfades the
 * two sets in depth and draw order. OnItemConfirm dispatches a confirmed item by comparing its
 * text with the StringTable keys the items were built from.
 */
using System;

/// <summary>
/// Menu screen on TransitionScreen; the base GetTransitionPosition() is squared in several places
/// below to slide text and items away.
/// </summary>
internal sealed class TitleScreen : TransitionScreen {
    /// <summary>
    /// Static, so the free-look toggle persists across TitleScreen instances; while it is set,
    /// LayoutItems pushes items out by 35 * 2 = 70 units and ScrollLines pins the text at X -500.
    /// </summary>
    public static bool freeCamera = false;

    private static readonly MenuItem playLevelsItem = new MenuItem( StringTable.Get( 286209735 ) );
    private static readonly MenuItem featuredItem = new MenuItem( StringTable.Get( 286209749 ) );

    /// <summary>
    /// Length in seconds of the logo fade phase; it is added to the 8.1-second camera flight when
    /// introRemaining is initialized, so it must be set before construction to take effect.
    /// </summary>
    public static double introDuration = 4.89;

    private static readonly string titleLabel = StringTable.Get( 286209700 );
    private static readonly Microsoft.Xna.Framework.Vector3 titlePosition = new Microsoft.Xna.Framework.Vector3( -13.75f, -7.8f, -2.5f );
    private static readonly string creditLabel = StringTable.Get( 286209725 );
    private static readonly Microsoft.Xna.Framework.Vector3 creditPosition = new Microsoft.Xna.Framework.Vector3( -4.3f, -.5f, -20f );
    private TextBillboard titleText;
    private TextBillboard creditText;
    private Microsoft.Xna.Framework.Matrix view;
    private Microsoft.Xna.Framework.Matrix projection;
    /// <summary>
    /// Starts at logoStart; Update moves it each intro frame, and Draw2 draws it only while
    /// introRemaining is above zero.
    /// </summary>
    private Billboard logoBillboard = new Billboard( logoStart, 4f, 1f, Microsoft.Xna.Framework.Vector3.Normalize( new Microsoft.Xna.Framework.Vector3( -0.025f, -0.0375f, -1.0f ) ), false, true );
    /// <summary>
    /// Update sets this to null the first time the game is not in trial mode; no code here
    /// reassigns it, and Draw2 and HandleInput test it for null.
    /// </summary>
    private Billboard upsellBillboard = new Billboard( new Microsoft.Xna.Framework.Vector3( 0f, 0f, 0f ), 2.5f, 1.25f, new Microsoft.Xna.Framework.Vector3( 1f, -1f, -10f ), false, true ); // upsell
    private Microsoft.Xna.Framework.Matrix logoWorld;
    /// <summary>
    /// 4.89 + 8.1 = 12.99 seconds: the first 4.89 fade the logo in and the last 8.1 are the camera
    /// flight measured by GetIntroProgress.
    /// </summary>
    private TimeSpan introRemaining = TimeSpan.FromSeconds( introDuration + 8.1 );
    /// <summary>
    /// Written from d in Update each intro frame; it runs from 1 down to 0 in the fade phase and
    /// stays 0 during the flight.
    /// </summary>
    private float fadeRemaining = 1.0f;
    /// <summary>
    /// 0 while the fade value d is above 0.5, then 1 - 2d, reaching 1 as d reaches 0.
    /// </summary>
    private float logoFade;
    /// <summary>
    /// Cleared on the first confirmed item, so the overlay scroll in OnItemConfirm runs once per
    /// instance.
    /// </summary>
    private bool themePending = true;
    /// <summary>
    /// The 1.7x enlargement of intro items waits until the first item reports a nonzero width, then
    /// runs once.
    /// </summary>
    private bool needsItemScale = true;
    /// <summary>
    /// Free-camera pan in X and Y, summed from the right sticks in HandleInput and reset to zero
    /// whenever free camera is off.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 cameraOffset = new Microsoft.Xna.Framework.Vector2( 0f, 0f );
    private Microsoft.Xna.Framework.PlayerIndex inputPlayer;

    /// <summary>
    /// Instance initializers run after static fields are set, so tutorialTexts, declared below, is
    /// already filled here.
    /// </summary>
    private readonly TextBillboard[] tutorialLines = new TextBillboard[tutorialTexts.Length];
    public static readonly Microsoft.Xna.Framework.Vector3 logoStart = new Microsoft.Xna.Framework.Vector3( 40f, 3.8f, 8.2f );
    public static readonly Microsoft.Xna.Framework.Vector3 cameraStart = new Microsoft.Xna.Framework.Vector3( 39.8f, 3.5f, 3.2f );
    private static readonly Microsoft.Xna.Framework.Vector3 cameraMid = new Microsoft.Xna.Framework.Vector3( -18.95f, 0f, -5f );
    private static readonly Microsoft.Xna.Framework.Vector3 cameraEnd = new Microsoft.Xna.Framework.Vector3( 25.5f, -1.5f, -6.5f );
    private static readonly Microsoft.Xna.Framework.Vector3 targetMid = new Microsoft.Xna.Framework.Vector3( -16f, 0f, 5f );
    private static readonly Microsoft.Xna.Framework.Vector3 targetEnd = new Microsoft.Xna.Framework.Vector3( 5f, 0f, 6f );
    /// <summary>
    /// Start of the tutorial text column; ResetLines stacks lines from here, and ScrollLines fades
    /// them by Z between -6.86 and 74.
    /// </summary>
    private static readonly Microsoft.Xna.Framework.Vector3 linesOrigin = new Microsoft.Xna.Framework.Vector3( 10f, -15.12f, -6.86f );
    /// <summary>
    /// Drift per second; ScrollLines adds one sixtieth of it per frame.
    /// </summary>
    private static readonly Microsoft.Xna.Framework.Vector3 linesVelocity = new Microsoft.Xna.Framework.Vector3( .016f, .14f, 1.12f );
    /// <summary>
    /// Before normalizing this is (0, 1.12, -0.265). The cross term (0, 1.12, -0.14) is
    /// perpendicular to the Y-Z part of linesVelocity, and the extra -0.125 on Z tilts the text
    /// away from it.
    /// </summary>
    private static readonly Microsoft.Xna.Framework.Vector3 linesNormal = Microsoft.Xna.Framework.Vector3.Normalize( Microsoft.Xna.Framework.Vector3.UnitZ * -.125f + Microsoft.Xna.Framework.Vector3.Cross( -Microsoft.Xna.Framework.Vector3.UnitX, linesVelocity ) );
    private bool showIntro = true;        // intro screen or demo level
    private float levelsFade = 0f;
    /// <summary>
    /// Set when the featured item opens the carousel; Update clears it once no CarouselMenu is left
    /// in Game.Components, and HandleInput ignores all input while it is set.
    /// </summary>
    private bool carouselOpen = false;
    /// <summary>
    /// Static and replaced by each constructor call; OnItemConfirm adds it to Game.Components when
    /// the featured item is confirmed.
    /// </summary>
    private static CarouselMenu carousel;
    private static readonly string[] tutorialTexts = new string[] {
        StringTable.Get( 286209678 ),
        StringTable.Get( 286209589 ),
        StringTable.Get( 286209554 ),
        StringTable.Get( 286209843 ),
        StringTable.Get( 286206057 ),
        StringTable.Get( 286206348 ),
        StringTable.Get( 286206573 ),
        StringTable.Get( 286206585 ),
        StringTable.Get( 286206495 ),
        StringTable.Get( 286206966 ),
        StringTable.Get( 286206768 ),
        StringTable.Get( 286207027 ),
        StringTable.Get( 286207320 ),
        StringTable.Get( 286207585 )
    };

    /// <summary>
    /// Shown first; its third entry is the shared playLevelsItem, which switches the menu to
    /// levelItems.
    /// </summary>
    private readonly MenuItem[] introItems = new MenuItem[] {
        new MenuItem( StringTable.Get( 286208920 ) ),
        new MenuItem( StringTable.Get( 286209165 ) ),
        playLevelsItem
    };
    /// <summary>
    /// Shown after play levels is confirmed; index 3 is the shared featuredItem that LoadContent
    /// tints toward yellow.
    /// </summary>
    private readonly MenuItem[] levelItems = new MenuItem[] {
        new MenuItem( StringTable.Get( 286209403 ) ),
        new MenuItem( StringTable.Get( 286209348 ) ),
        new MenuItem( StringTable.Get( 286209367 ) ),
        featuredItem,
        new MenuItem( StringTable.Get( 286209320 ) )
    };
    /// <summary>
    /// Maps introRemaining to flight progress: 0 for the whole fade phase (above 8.1 s), then
    /// linear up to 1. With 4.05 s left it returns 1 - 4.05/8.1 = 0.5; zero or less gives 1.
    /// </summary>
    private float GetIntroProgress() {
        if ( introRemaining <= TimeSpan.Zero ) { // time's up
            return 1f;
        } else if ( introRemaining.TotalSeconds > 8.1 ) {
            return 0f;
        } else {
            return (float)( 1.0 - ( introRemaining.TotalSeconds / 8.1 ) );
        }
    }
    /// <summary>
    /// Pan per frame per stick at an assumed 60 fps: (2, 0.8)/60 ≈ (0.033, 0.013), added once for
    /// each of the four pads.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 stickSpeed = new Microsoft.Xna.Framework.Vector2(2f, .8f) * (float)( 1.0 / /*fps*/60);

    /// <summary>
    /// Builds the text billboards and both item sets, parks the tutorial lines far away, passes
    /// null to ChangeLevel and configures the shared carousel; the logo and upsell textures wait
    /// for LoadContent.
    /// </summary>
    public TitleScreen(Microsoft.Xna.Framework.Game game, Microsoft.Xna.Framework.Graphics.SpriteFont menuFont, Microsoft.Xna.Framework.Graphics.SpriteFont titleFont, Microsoft.Xna.Framework.Graphics.SpriteFont buttonFont, Microsoft.Xna.Framework.Graphics.SpriteFont textFont) {
        titleText = new TextBillboard(game.GraphicsDevice, titleFont, titleFont.MeasureString(titleLabel),
            titlePosition, 8.3f, 2f, -Microsoft.Xna.Framework.Vector3.UnitZ, false, true);
        titleText.SetText(titleLabel);

        creditText = new TextBillboard(game.GraphicsDevice, titleFont, titleFont.MeasureString(creditLabel),
            creditPosition, 7f, 1.75f,
            new Microsoft.Xna.Framework.Vector3(2f, -2f, -8f), false, true);
        creditText.SetText(creditLabel);

        // Each item's facing direction is stepped before normalizing, so lower items turn further;
        // intro items step X by 0.1 and Y by 0.075, level items by half that.
        var v = new Microsoft.Xna.Framework.Vector3(0.25f, 0.05f, -1.0f);
        foreach (var mi in introItems) {
            mi.SetTextColor(new Microsoft.Xna.Framework.Color(.11f, .11f, .08f, .8f));
            mi.Font = menuFont;
            mi.SetDirection(Microsoft.Xna.Framework.Vector3.Normalize(v));
            v.X += .1f;
            v.Y += .075f;
        }

        v = new Microsoft.Xna.Framework.Vector3(0.25f, 0.05f, -1.0f);
        foreach (var mi in levelItems) {
            mi.SetTextColor(new Microsoft.Xna.Framework.Color(.11f, .11f, .08f, .8f));
            mi.Font = menuFont;
            mi.SetDirection(Microsoft.Xna.Framework.Vector3.Normalize(v));
            v.X += .05f;
            v.Y += .025f;
        }

        for (int i = 0; i < tutorialLines.Length; i++ ) {
            // The first line always uses titleFont. Other lines pick their font from their leading text.
            var font = i < 1 || tutorialTexts[i].StartsWith(StringTable.Get(286209333)) ? titleFont
                : tutorialTexts[i].StartsWith(StringTable.Get(286209287)) || tutorialTexts[i].StartsWith(StringTable.Get(286209301)) ? buttonFont : textFont;
            // Billboard size is the measured pixel size scaled to world units, width over 32 and
            // height over 17.5, so a 320x35 line becomes 10 by 2 units.
            var size = font.MeasureString( tutorialTexts[i] );

            // Lines start at Z 2000, beyond the visible range, so the first ScrollLines call sees
            // the far end out of view and runs ResetLines.
            tutorialLines[i] = new TextBillboard( game.GraphicsDevice,
                font, size, Microsoft.Xna.Framework.Vector3.UnitZ * 2000f,
                size.X / 32f, size.Y / 17.5f, linesNormal, false, true );
            tutorialLines[i].SetText( tutorialTexts[i] );
            tutorialLines[i].Redraw( false );
        }

        GameHost.GetStage().ChangeLevel( null );
        // Row 0 of TextureSet.Labels is skipped, so the array holds one set fewer than there are
        // rows, and row i goes into slot i - 1.
        var sets = new TextureSet[ TextureSet.Labels.GetLength( 0 ) - 1 ];
        for ( var i = 0; i < TextureSet.Labels.GetLength( 0 ); i++ ) {
            if ( i == 0 )
                continue;

            // Columns 0 to 3 of each row are passed, with a StringTable prefix added to column 1.
            sets[i - 1] = new TextureSet( game.Content, TextureSet.Labels[i][0], StringTable.Get( 286209761 ) + TextureSet.Labels[i][1], TextureSet.Labels[i][2], TextureSet.Labels[i][3] );
        }

        carousel = new CarouselMenu( game, null, sets, menuFont, game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>( StringTable.Get( 286209770 ) ) );
        // The layout values below are pixels on a 1920x1080 screen.
        carousel.ScreenSize = new Microsoft.Xna.Framework.Point( 1920, 1080 );
        carousel.ScreenshotLabelY = 950;
        carousel.CounterScale = .5f;
        carousel.ItemSpacing = 7;
        carousel.BannerHeight = 210;
        carousel.MarkerSize = 45;
        carousel.Padding = 6;
        carousel.ItemCollapsedHeight = 155;
        carousel.ItemExpandedHeight = 292;
        carousel.TitleScale = 1.25f;
        // Each tint gets both a sprite scale and a line spacing. The calls are kept in
        // this order.
        carousel.ItemTint.SpriteScale = .575f;
        carousel.DetailTint.SpriteScale = .5f;
        carousel.DetailTint.VerticalSpacing = 22;
        carousel.ItemTint.VerticalSpacing = 22;
    }
    private void ResetLines() {
        var dir = -Microsoft.Xna.Framework.Vector3.Normalize(new Microsoft.Xna.Framework.Vector3(0f, linesVelocity.Y, linesVelocity.Z));
        var ori = linesOrigin;

        // While GetTransitionPosition() is above zero, the lines are pushed off sideways by its square times 500.
        if (GetTransitionPosition() > 0f) {
            ori.X += GetTransitionPosition() * GetTransitionPosition() * -500f;
        }

        for (int i = 0; i < tutorialLines.Length; i++) {
            ori += tutorialLines[i].GetSize().Y * dir * .5f;
            tutorialLines[i].SetPosition(ori);
            ori += tutorialLines[i].GetSize().Y * dir * .5f;
            ori = ori + dir * (i == 2 ? 12f : ((i == 0 || i == 3) ? 7f : 5f));
        }
    }
    private void ScrollLines() { // scroll text into view
        if (tutorialLines[tutorialTexts.Length - 1].GetPosition().Z - tutorialLines[tutorialLines.Length - 1].GetSize().Y / 2f <= 74f) { // can see far end of lines
            var amt = linesOrigin.X;
            if (freeCamera) {
                amt = -500f;
            } else if (GetTransitionPosition() > 0f) {
                amt += GetTransitionPosition() * GetTransitionPosition() * -500f;
            }

            amt -= tutorialLines[0].GetPosition().X;

            for (int i = 0; i < tutorialLines.Length; i++) {
                tutorialLines[i].SetPosition(tutorialLines[i].GetPosition() + Microsoft.Xna.Framework.Vector3.UnitX * amt + linesVelocity * (float)( 1.0 / /*fps*/60));
                tutorialLines[i].SetAlpha(Microsoft.Xna.Framework.MathHelper.SmoothStep(0f, 1f,
                    1f - Microsoft.Xna.Framework.MathHelper.Clamp((tutorialLines[i].GetPosition().Z - linesOrigin.Z) / (74f - linesOrigin.Z), 0f, 1f)));
            }
        } else {
            ResetLines();
        }
    }

    /// <summary>
    /// Loads the logo and upsell textures, renders the text billboards, aims the camera for the
    /// first intro frame and tints the featured item, all before the base load.
    /// </summary>
    public override void LoadContent() {
        logoBillboard.SetTexture(GetScreenManager().Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringTable.Get(286207496)));
        upsellBillboard.SetTexture(GetScreenManager().Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(StringTable.Get(286207518)));

        titleText.Redraw( false );
        creditText.Redraw( false );

        // The camera starts aimed at the logo's start point, offset by the logo's normal.
        Camera.Current.LookAt(cameraStart, (logoStart - logoBillboard.GetNormal()));

        // The selected colour moves 60% toward yellow and the normal colour 25%, so the featured
        // item stands out in both states; featuredItem is static, so the tint stays on the shared
        // item.
        featuredItem.SelectedColor = Microsoft.Xna.Framework.Color.Lerp(featuredItem.SelectedColor, Microsoft.Xna.Framework.Color.Yellow, .6f);
        featuredItem.NormalColor = Microsoft.Xna.Framework.Color.Lerp(featuredItem.NormalColor, Microsoft.Xna.Framework.Color.Yellow, .25f);

        base.LoadContent();
    }
    /// <summary>
    /// Runs the action of the confirmed entry, then plays the coin sound and calls the base
    /// handler.
    /// </summary>
    protected override void OnItemConfirm( int clickIndex, Microsoft.Xna.Framework.PlayerIndex clickPlayer ) { // clicked item
        if ( clickIndex < 0 || clickIndex >= GetMenuEntries().Count ) { // recover
            RefreshItems();
        }

        if ( themePending ) {
            themePending = false;
            GameHost.GetOverlay().ScrollBy( GameHost.GetOverlay().CountItems() );
        }

        // Each branch compares this text with a StringTable key that an item above was built with,
        // so an item's label and its action share one key.
        var item = GetMenuEntries()[clickIndex].GetText();
        if (item == StringTable.Get(286208920)) {
            if ( GameHost.GetOverlay().GetScreenState() == ScreenState.Active) // already part way through
                return;

            GetScreenManager().AddScreen(GameHost.GetOverlay(), clickPlayer);
        } else if (item == StringTable.Get(286209749)) {
            // carouselOpen, Visible and Enabled are all set true before the carousel joins
            // Game.Components.
            carouselOpen = carousel.Visible = carousel.Enabled = true;
            GetScreenManager().Game.Components.Add( carousel );
        } else if (item == StringTable.Get(286209165)) {
            if (MainMenuScreen.Instance.GetScreenState() == ScreenState.Active) // already part way through
                return;

            MainMenuScreen.Instance.SetOptionalEntryVisible(true);
            GetScreenManager().AddScreen(MainMenuScreen.Instance, clickPlayer);
        } else if (item == StringTable.Get(286209320)) {
            ExitScreen();
        } else if (item == StringTable.Get(286207980)) {
            GetScreenManager().AddScreen(new TrialPurchaseScreen(GetScreenManager()), clickPlayer);
        } else if (item == StringTable.Get(286209735)) { // play all levels
            // Switches showIntro to the level set, selects its first entry and extends the
            // cooldown; LayoutItems, through RefreshItems, swaps the entries and starts the
            // crossfade.
            GameHost.GetCoinSound().Play();
            showIntro = false;
            SetSelectedIndex( 0 );
            GameHost.ExtendCooldown();
        } else if (item == StringTable.Get(286209403)) {
            // The first level item acts as a way back: OnConfirm returns to introItems.
            OnConfirm( clickPlayer );
        } else if (item == StringTable.Get(286209367)) {
            GetScreenManager().AddScreen(new MenuScreen(GetScreenManager(), clickPlayer, -1, null), clickPlayer);
        } else if (item == StringTable.Get(286209348)) {
            GetScreenManager().AddScreen(new SubScreen(this), clickPlayer);
        }

        GameHost.GetCoinSound().Play();
        base.OnItemConfirm( clickIndex, clickPlayer );
    }

    /// <summary>
    /// Ignores input while the carousel is open; during the intro only confirm is read, and it
    /// skips to the menu by zeroing introRemaining.
    /// </summary>
    public override void HandleInput(InputState input) {
        if (carouselOpen)
            return;
        if (introRemaining <= TimeSpan.Zero) { // display menu
            // input
            if (freeCamera) {
                // The right sticks of all four pads are summed, each mirrored on X by
                // GameplayScreen.MirrorX, so any pad can pan.
                for (int i=0; i<4; i++) { // companion support
                    cameraOffset += GameplayScreen.MirrorX(input.GamePadStates[i].ThumbSticks.Right) * stickSpeed;
                }
            } else {
                cameraOffset = Microsoft.Xna.Framework.Vector2.Zero;
            }

            // Right shoulder toggles free camera only when
            // ScoreEntry.CountCompleted(ButtonCode.None) is at least 40; the return skips menu
            // input for that frame.
            if ( input.IsButtonPressed( Microsoft.Xna.Framework.Input.Buttons.RightShoulder, null, out inputPlayer ) && ScoreEntry.CountCompleted( ButtonCode.None ) >= 40 ) {
                freeCamera = !freeCamera;
                return;
            }

            if (
                input.IsButtonPressed( Microsoft.Xna.Framework.Input.Buttons.X, null, out inputPlayer ) ||
                input.IsKeyPressed( Microsoft.Xna.Framework.Input.Keys.X, null, out inputPlayer )
            ) {
                // In trial mode, the X button or X key opens TrialPurchaseScreen while the upsell
                // billboard still exists, and the frame's menu input is skipped.
                if ( Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && upsellBillboard != null ) { // upsell
                    GetScreenManager().AddScreen( new TrialPurchaseScreen( GetScreenManager() ), inputPlayer );
                    return;
                }
            }

            // Selection and set are saved so that a jump made by base.HandleInput can be judged
            // afterwards.
            var origSel = GetSelectedIndex();
            var origPlay = showIntro;

            base.HandleInput(input); // update

            // A move of more than one entry is undone unless showIntro changed in the same call.
            // Switching sets resets selection to 0, so going from intro index 2 to level index 0
            // is a jump of two that is kept.
            if (Math.Abs(origSel - GetSelectedIndex()) > 1) {
                if (showIntro == origPlay)
                    SetSelectedIndex( origSel );
            }
        } else {
            // just pressed start
            if ( input.IsConfirmPressed( null, out inputPlayer ) )
                introRemaining = TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Each frame runs, in order: one-time item scaling, upsell placement, then either the intro
    /// animation or the menu camera and text scroll, the carousel check, the hidden item set's
    /// update, the base update and layout.
    /// </summary>
    public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool covered, bool focus) {
        if (needsItemScale && (introItems[0].GetSize().X > 0)) {
            needsItemScale = false;

            foreach (var item in introItems) {
                item.SetSize(item.GetSize() * 1.7f);
            }
        }


        // The trial check runs each frame; outside trial mode the billboard is dropped for good.
        if (upsellBillboard != null) {
            if ( Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode) {
                if (introRemaining > TimeSpan.Zero) {
                    // Slides down from 50 units above its rest point over the last 5 seconds of
                    // the intro; with 2.5 s left it sits 25 units up.
                    upsellBillboard.SetPosition( new Microsoft.Xna.Framework.Vector3( -11f, .75f, -9.5f ) + Microsoft.Xna.Framework.Vector3.UnitY * 50f * ( introRemaining.TotalSeconds > 5 ? 1f : (float)( introRemaining.TotalSeconds / 5.0 ) ) );
                } else {
                    // After the intro it slides left by 13 times the transition position and bobs
                    // on Z. The term 1 - |ms - 500|/500 is a triangle peaking at 500 ms, and its
                    // sign flips on odd seconds, so Z swings between -9.9 and -9.1. At 250 ms of
                    // an even second, Z is -(9.5 + 0.2) = -9.7.
                    upsellBillboard.SetPosition(new Microsoft.Xna.Framework.Vector3(-11f - (GetTransitionPosition() * 13f), .75f, -(9.5f + .4f * (gameTime.TotalGameTime.Seconds % 2 == 0 ? 1 : -1) * (1f - Math.Abs((gameTime.TotalGameTime.Milliseconds - 500) /500f)))));
                }
            } else {
                // take it away
                upsellBillboard = null;
            }
        }
        
        // When the screen is neither covered nor focused and the camera transition has finished,
        // any stage level other than ScoreEntry.GetFirst() is cleared.
        if (!covered && !focus && Camera.Current.GetTransitionProgress() >= 1f && GameHost.GetStage().GetCurrentLevel() != ScoreEntry.GetFirst()) {
            GameHost.GetStage().ChangeLevel(null);
        }

        // Elapsed time is subtracted before progress is read, so the frame that crosses zero gets
        // t = 1 and ends the flight exactly at cameraEnd.
        if (introRemaining > TimeSpan.Zero) { // fading in
            introRemaining -= gameTime.ElapsedGameTime;

            var t = GetIntroProgress();
            var d = 0f;
            // During the fade phase, d runs from 1 to 0 over introDuration; with 10.545 s left, d
            // = 2.445/4.89 = 0.5. The camera is not moved here, so it keeps the aim set in
            // LoadContent.
            if (t == 0f) { // fade
                d = (float)( ( introRemaining.TotalSeconds - 8.1 ) / introDuration );
            } else if (t < .6f) {
                // First 60% of the flight: a linear move from cameraStart to cameraMid, with the
                // aim going from the logo point to targetMid and t scaled by 1/0.6.
                Camera.Current.LookAt(Microsoft.Xna.Framework.Vector3.Lerp(cameraStart, cameraMid, t * (1f/.6f)), Microsoft.Xna.Framework.Vector3.Lerp(logoStart - logoBillboard.GetNormal(), targetMid, t * (1f/.6f)));
            } else {
                // Last 40%: a smoothed move to cameraEnd and targetEnd, with (t - 0.6)/0.4 running
                // from 0 to 1.
                Camera.Current.LookAt(Microsoft.Xna.Framework.Vector3.SmoothStep(cameraMid, cameraEnd, (t - .6f) * (1f/.4f)), Microsoft.Xna.Framework.Vector3.SmoothStep(targetMid, targetEnd, (t - .6f) * (1f/.4f)));
            }

            // Y builds on the current Y by 0.41666666 * t each frame, so the total rise depends on
            // the frame count; Z is logoStart.Z plus 1.4 * d, reaching logoStart.Z as d reaches 0.
            logoBillboard.SetPosition( new Microsoft.Xna.Framework.Vector3( logoStart.X - .3f, logoBillboard.GetPosition().Y + .41666666f * t, logoStart.Z + 1.4f * d ) );
            // The model's X tilt goes from 0.35 - 0.6 = -0.25 radians at d = 1 to 0.35 at d = 0,
            // and the model sits 1.8 units along X from the logo.
            logoWorld = Microsoft.Xna.Framework.Matrix.CreateRotationY(0f) *
                    Microsoft.Xna.Framework.Matrix.CreateRotationX(0.35f - .6f * d) *
                    Microsoft.Xna.Framework.Matrix.CreateTranslation(logoBillboard.GetPosition() + Microsoft.Xna.Framework.Vector3.UnitX * 1.8f);
            fadeRemaining = d;
            logoFade = 1f - (d > .5f ? 1f : 2f * d);
        } else {
            // Runs only while the screen has not fully transitioned out; Draw2 uses the same test
            // to draw the text.
            if (GetTransitionPosition() < 1f)
                ScrollLines();

            // Presence and camera are set only when this screen is uncovered or fewer than two
            // screens exist.
            if (!covered || GetScreenManager().GetScreenCount() < 2) {
                GameHost.presenceMode = Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.AtMenu;

                // Free camera looks straight along +Z from Z -37 to Z 6, with both points panned
                // by cameraOffset.
                if (freeCamera)
                    Camera.Current.LookAt(new Microsoft.Xna.Framework.Vector3(cameraOffset, -37f), new Microsoft.Xna.Framework.Vector3(cameraOffset, 6f));
                else
                    Camera.Current.LookAt(new Microsoft.Xna.Framework.Vector3(0f, -4.5f, -37f), (Microsoft.Xna.Framework.Vector3.UnitY * -4f + Microsoft.Xna.Framework.Vector3.UnitZ * 6f));
            }
        }

        // Worked out again each frame from Game.Components, so it stays set while any CarouselMenu
        // component remains.
        if (carouselOpen) {
            carouselOpen = false;
            foreach (var mgc in GetScreenManager().Game.Components) {
                if ( mgc is CarouselMenu ) {
                    carouselOpen = true;
                    break;
                }
            }
        }

        // Loops over the set that is not in the menu entries and updates it unselected; Draw2
        // draws this same set during the crossfade.
        foreach (var mi in showIntro ? levelItems : introItems) {
            mi.Update( this, false, gameTime );
        }

        base.Update(gameTime, covered, focus);

        // Runs after the base update so that positions use this frame's selection fades.
        LayoutItems();
    }
    /// <summary>
    /// Acts only while the level set is shown: calls Bootstrapper.Rumble for the player, returns to
    /// the intro set at its first entry and plays the coin sound.
    /// </summary>
    protected override void OnConfirm( Microsoft.Xna.Framework.PlayerIndex _ ) {
        if (!showIntro) { // back to demo
            Bootstrapper.Rumble( _ );

            showIntro = true;
            SetSelectedIndex( 0 );
            GameHost.GetCoinSound().Play();
            GameHost.ExtendCooldown();
        }
    }

    /// <summary>
    /// Draw order: the intro logo and model, tutorial text, title, upsell and credit, the outgoing
    /// item set if it goes behind, the menu entries, then the outgoing set if it goes in front.
    /// </summary>
    public override void Draw2(Microsoft.Xna.Framework.GameTime gameTime) {
        Camera.Current.GetView( GameHost.IsFirstEye(), out view );

        if (introRemaining > TimeSpan.Zero) {
            projection = Camera.Current.Projection;

            // Depth testing is turned off on the device before the logo billboard and target model
            // are drawn.
            logoBillboard.GetTexture().GraphicsDevice.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.None;
            logoBillboard.Draw(ref view, ref projection);
            GameHost.ApplyModelStyle( GameHost.GetTargetModel(), false, 1f, GameHost.GetEnemyTexture(), Microsoft.Xna.Framework.Vector3.Zero);
            GameHost.GetTargetModel().Draw(logoWorld, view, projection);
        }

        if (GetTransitionPosition() < 1f) {
            for (int i = 0; i < tutorialLines.Length; i++) {
                tutorialLines[i].Draw(ref view, ref projection);
            }
        }

        // The title is skipped once LayoutItems has faded its alpha to zero.
        if (titleText.GetAlpha() > 0f) {
            titleText.Draw(ref view, ref projection);
        }

        // The credit text is tied to the upsell billboard and disappears with it.
        if (upsellBillboard != null) {
            upsellBillboard.Draw(ref view, ref projection);
            creditText.Draw(ref view, ref projection);
        }

        // draw menu buttons
        if (levelsFade > 0f && levelsFade < 1f && levelsFade > 0.5f == showIntro) {
            // The outgoing set is drawn before the entries while (levelsFade > 0.5) equals
            // showIntro, and after them in the other half. When switching to levels, it is drawn
            // first until levelsFade passes 0.5, then last.
            foreach (var mi in showIntro ? levelItems : introItems) {
                mi.Draw(this, false, gameTime);
            }
        }

        // Unselected entries are drawn from last to first, and the selected entry is drawn after
        // all of them so it ends up on top.
        for (int i = GetMenuEntries().Count - 1; i >= 0; i--) {
            if (i == GetSelectedIndex())
                continue;

            GetMenuEntries()[i].Draw(this, false, gameTime);
        }

        if (GetMenuEntries().Count > 0)
            GetMenuEntries()[GetSelectedIndex()].Draw(this, true, gameTime);


        if (levelsFade > 0f && levelsFade < 1f && levelsFade > 0.5f != showIntro) {
            foreach (var mi in showIntro ? levelItems : introItems) {
                mi.Draw(this, false, gameTime);
            }
        }
    }
    /// <summary>
    /// Refills the menu entries with the set matching showIntro when they are empty or still hold
    /// the other set; otherwise it leaves them as they are.
    /// </summary>
    private void RefreshItems() {
        // The other set is detected by the first entry being introItems[0] while levels are
        // wanted, or the last entry being the last of levelItems while the intro is wanted.
        if ( GetMenuEntries().Count < 1 || ( GetMenuEntries()[0] == introItems[0] && !showIntro ) || ( GetMenuEntries()[GetMenuEntries().Count - 1] == levelItems[levelItems.Length - 1] && showIntro ) ) {
            GetMenuEntries().Clear();
            foreach (var mi in showIntro ? introItems : levelItems) {
                GetMenuEntries().Add( mi );
            }
        }
    }
    /// <summary>
    /// Each frame places both item sets, the title and the credit text from the transition
    /// position, levelsFade and each item's selection fade.
    /// </summary>
    protected override void LayoutItems() {
        RefreshItems();

        // Steps 0.025 per call, so a full crossfade takes 40 calls.
        if (showIntro && levelsFade > 0f) // fade in to intro
            levelsFade = Math.Max(0f, levelsFade - .025f);
        else if (!showIntro && levelsFade < 1f) // fade in to levels
            levelsFade = Math.Min(1f, levelsFade + .025f);

        // The squared transition position eases the slide-out; halfway through, items shift by 35
        // * 0.25 = 8.75 units.
        var ix = GetTransitionPosition() * GetTransitionPosition();
        var offX = 35f * (freeCamera ? 2f : ix);
        var pad = 1.5f;
        var padMd = 4f;
        var extr = 30f;

        var v = new Microsoft.Xna.Framework.Vector3(-4f, -5.9f, -12.5f);
        foreach (var mi in introItems) {
            // A selected item pushes out along its offset direction by up to 4 units, plus a
            // 1.5-unit pulse, all scaled by its selection fade.
            var itemPos = v + Microsoft.Xna.Framework.Vector3.UnitX * offX + mi.GetOffsetDirection() * mi.GetSelectionFade() * padMd + pad * mi.GetOffsetDirection() * mi.GetSelectionFade() * GetPulse();
            mi.SetPosition(new Microsoft.Xna.Framework.Vector2(itemPos.X, itemPos.Y));
            // Pushes intro items back by up to 30 as levelsFade rises; level items below use 1 -
            // levelsFade, so the shown set sits at its base depth.
            mi.SetDepth(itemPos.Z + levelsFade * -extr);

            // The sign alternates per item so items slide off to alternate sides; after the three
            // intro items, the level set starts with the opposite sign.
            offX = -offX;
            // X grows 2.13-fold per item: -4, -8.52, -18.15; level items grow 1.25-fold: -6, -7.5,
            // -9.375.
            v.X += v.X * 1.13f;
            v.Y -= mi.GetSize().Y * 1.6f;
            v.Z += 9;
        }

        v = new Microsoft.Xna.Framework.Vector3(-6f, -5.5f, -9f);
        foreach (var mi in levelItems) {
            var itemPos = v + Microsoft.Xna.Framework.Vector3.UnitX * offX + mi.GetOffsetDirection() * mi.GetSelectionFade() * padMd + pad * mi.GetOffsetDirection() * mi.GetSelectionFade() * GetPulse();
            mi.SetPosition(new Microsoft.Xna.Framework.Vector2(itemPos.X, itemPos.Y));
            mi.SetDepth(itemPos.Z + (1f-levelsFade) * -extr);

            offX = -offX;
            v.X += v.X * .25f;
            v.Y -= mi.GetSize().Y * 1.4f;
            v.Z += 2.2f;
        }

        // With difficulty 0, the title alpha follows the second entry's selection fade from 0.24
        // to 1 (a fade of 0.5 gives 0.62); otherwise it drops by 0.0275 per call down to 0.
        titleText.SetAlpha( ( MainMenuScreen.Instance.GetDifficulty() == 0 ? ( GetMenuEntries()[1] as MenuItem ).GetSelectionFade() * .76f + .24f : Math.Max(0f, titleText.GetAlpha() - .0275f) ) );
        // The credit rises by up to 100 units and the title below drops by up to 140 as the
        // transition runs, both by the squared position.
        creditText.SetPosition( creditPosition + ix * Microsoft.Xna.Framework.Vector3.UnitY * 100 );

        // scroll text
        var pos = titlePosition + Microsoft.Xna.Framework.Vector3.UnitY * -140f * ix + Microsoft.Xna.Framework.Vector3.UnitZ * levelsFade * -extr;
        titleText.SetPosition( pos );
    }

    /// <summary>
    /// An empty popup pushed by the second level item; cancel closes it.
    /// </summary>
    private sealed class SubScreen : GameScreen {
        private readonly TitleScreen owner;
        private bool isOpen = true;

        /// <summary>
        /// Flags itself as a popup before storing the owner.
        /// </summary>
        public SubScreen(TitleScreen a) {
            SetPopup(true);
            owner = a;
        }

        public override void HandleInput(InputState input) {
            Microsoft.Xna.Framework.PlayerIndex player;
            // It has no entries, so cancel is the only input: it closes the popup.
            if ( input.IsCancelPressed( GetControllingPlayer(), out player ) )
                ExitScreen();
        }
    }
}
