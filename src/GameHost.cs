/*
 * Runs the game on top of the XNA-style Game class. The constructor registers the drawable
 * components and optional Xbox Live services and picks a back buffer size. LoadContent fills
 * static fields with models, textures, sounds, songs and fonts, which other code reads through
 * static getters. Update counts down a sound cooldown, rotates background music through a fixed
 * ten-entry playlist, opens an exit confirmation once no menu screens remain, and pushes presence
 * changes to signed-in gamers. Each Draw renders every component twice, once into each of two
 * off-screen targets, then composites them as a blend, as alternating frames or as a split screen,
 * depending on the main menu's mode.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

/// <summary>
/// Main class driving the game.
/// </summary>
sealed class GameHost : Game
{
    // Constants
    public readonly int playerCount = 2;
    public static readonly Color[] palette = new Color[] {
            new Color(171, 172, 171),
            new Color(253, 255, 253),
            new Color(78, 80, 78),
        };

    /// <summary>
    /// Starts false; the constructor can only switch it on from the program flag, and it decides
    /// both whether FrameTimer is added and whether the timer text is drawn.
    /// </summary>
    static bool showFrameTimer = false;


    // variables
    int renderWidth, renderHeight;
    GraphicsDeviceManager mgmt;
    SpriteBatch sprites;
    GameContext scoreMenu;
    RenderTarget2D renderTarget1, renderTarget2, blurTarget1;
    Rectangle saveIconBounds;
    Texture2D saveIcon;
    SpriteFont scoreFont;
    Song mainTheme, mainTheme2, slideTheme;
    /// <summary>
    /// Countdown until Update next checks the music; starting at one second delays the first track
    /// by one second of game time, and each check resets it from the current song's remaining
    /// length.
    /// </summary>
    TimeSpan mainThemeDuration = TimeSpan.FromSeconds(1);
    Song[] mainThemeOrder = new Song[10];
    /// <summary>
    /// Index of the last track started; -1 makes the first pre-increment in Update select entry 0.
    /// </summary>
    int mainThemeState = -1;
    int localScreenHeight;
    /// <summary>
    /// Counts down the updates between trial-mode checks; starting at 0 makes the first Update
    /// check at once.
    /// </summary>
    int skipShow;
    /// <summary>
    /// Flips on every RenderScene call; in the one-view modes it picks which of the two renders
    /// reaches the screen this frame.
    /// </summary>
    bool framestart = true;
    readonly Vector2 fpsPosition = new Vector2(500f, 30f);
    /// <summary>
    /// The fixed seed gives the same sequence of random friend picks on each run.
    /// </summary>
    public static readonly Random random = new Random(1337);

    public static int presenceValue = 0;
    /// <summary>
    /// lastSetPresence starts at the enum's default of 0 and this cast value differs from it, so
    /// the first Update pushes presence to all signed-in gamers.
    /// </summary>
    public static GamerPresenceMode presenceMode = (GamerPresenceMode)47;
    private static GamerPresenceMode lastSetPresence;

    /// <summary>
    /// Number of frames the save icon is still drawn; raised by ExtendFlash and OpenStorage and
    /// lowered by one per drawn frame in RenderScene.
    /// </summary>
    private static int saveIconFrames = 0;

    private static bool liveAvailable;
    /// <summary>
    /// Set by every Update, so IsConnectivityReady reports true from the first Update on.
    /// </summary>
    private static bool updateStarted;
    static bool firstEye;

    /// <summary>
    /// These assets are set only by the private setters called from LoadContent, so the public
    /// getters return null before LoadContent has run.
    /// </summary>
    static Model ring1;
    static Model ring2;
    static Model ring3;
    static Texture2D ring1Tex;
    static Texture2D ring2Tex;
    static SoundEffect rocketHum;
    static SoundEffect bomb;
    static SoundEffect obboom;
    static SoundEffect pickup;
    static SoundEffect hyperSpaceInsert;
    static SoundEffect hyperSpaceCollect;
    static SoundEffect hyperSpaceDisappear;
    static SoundEffect starPentalBg;
    static SoundEffect starPentalDis;
    static SoundEffect starPentalExp;
    static PlayScene playScene;

    /// <summary>
    /// Holds a fixed number of instances per pooled effect; LoadContent registers only the three
    /// effects used by PlayToggleSound and PlayRotatingSound, and looking up any other effect
    /// throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<SoundEffect, SoundEffectInstance[]> soundPool = new Dictionary<SoundEffect, SoundEffectInstance[]>();
    private static int rotatingIndex = 0;

    /// <summary>
    /// While positive, PlayRotatingSound stays silent; Update subtracts each frame's elapsed time,
    /// so at 16.7 ms per frame the initial 100 ms lasts six updates.
    /// </summary>
    private static TimeSpan bufferedTime = TimeSpan.FromMilliseconds(100);

    public static void ExtendCooldown()
    {
        // Each call adds 67 ms, about four more 16.7 ms updates of silence for the rotating sound.
        bufferedTime += TimeSpan.FromMilliseconds(67);
    }

    /// <summary>
    /// Filled in order by LoadContent; if a font fails to load the loop stops, so that slot and
    /// every later one stay null.
    /// </summary>
    internal static SpriteFont[] fonts = new SpriteFont[4];
    private bool showScore = true;

    public static void ExtendFlash(int count)
    {
        // Negative counts are rejected, so the frame count only grows here and shrinks by one per
        // drawn frame.
        if (count < 0) throw new ArgumentException();
        saveIconFrames += count;
    }


    public static IsolatedStorageFile OpenStorage(bool cont)
    {
        // Passing true adds three frames of the save icon, which RenderScene fades out over those
        // frames.
        if (cont) saveIconFrames += 3;
        return IsolatedStorageFile.GetUserStoreForApplication();
    }

    /// <summary>
    /// True only if the constructor added the gamer services component; it stays false in offline
    /// mode or when adding it threw.
    /// </summary>
    public static bool IsConnected()
    {
        return liveAvailable;
    }
    static void setLiveAvailable(bool val)
    {
        liveAvailable = val;
    }
    public static bool IsConnectivityReady()
    {
        return updateStarted;
    }
    static void setUpdateStarted(bool val)
    {
        updateStarted = val;
    }

    public static PlayScene GetStage()
    {
        return playScene;
    }
    static void setStage(PlayScene eng)
    {
        playScene = eng;
    }
    /// <summary>
    /// True during the first of RenderScene's two component passes and false during the second.
    /// </summary>
    public static bool IsFirstEye()
    {
        return firstEye;
    }
    static void setFirstEye(bool val)
    {
        firstEye = val;
    }

    ///models
    public static Model GetPlayerModel()
    {
        return ring1;
    }
    static void setRing1(Model val)
    {
        ring1 = val;
    }
    public static Model GetEnemyModel()
    {
        return ring2;
    }
    static void setRing2(Model val)
    {
        ring2 = val;
    }
    public static Model GetTargetModel()
    {
        return ring3;
    }
    static void setRing3(Model val)
    {
        ring3 = val;
    }

    //textures
    public static Texture2D GetPlayerTexture()
    {
        return ring1Tex;
    }
    static void setRing1Tex(Texture2D val)
    {
        ring1Tex = val;
    }
    public static Texture2D GetEnemyTexture()
    {
        return ring2Tex;
    }
    static void setRing2Tex(Texture2D val)
    {
        ring2Tex = val;
    }

    //sfx
    public static SoundEffect GetShotSound()
    {
        return rocketHum;
    }
    static void setHum(SoundEffect val)
    {
        rocketHum = val;
    }
    public static SoundEffect GetHitSound()
    {
        return bomb;
    }
    static void setBomb(SoundEffect val)
    {
        bomb = val;
    }
    public static SoundEffect GetJumpSound()
    {
        return obboom;
    }
    static void setObBoom(SoundEffect val)
    {
        obboom = val;
    }
    public static SoundEffect GetCoinSound()
    {
        return pickup;
    }
    static void setPickup(SoundEffect val)
    {
        pickup = val;
    }
    public static SoundEffect GetExplodeSound()
    {
        return hyperSpaceInsert;
    }
    static void setHyperSpaceInsert(SoundEffect val)
    {
        hyperSpaceInsert = val;
    }
    public static SoundEffect GetPickupSound()
    {
        return hyperSpaceCollect;
    }
    static void setHyperSpaceCollect(SoundEffect val)
    {
        hyperSpaceCollect = val;
    }
    public static SoundEffect GetLandSound()
    {
        return hyperSpaceDisappear;
    }
    static void setHyperSpaceDisappear(SoundEffect val)
    {
        hyperSpaceDisappear = val;
    }
    static SoundEffect getStarPentalBg()
    {
        return starPentalBg;
    }
    static void setStarPentalBg(SoundEffect val)
    {
        starPentalBg = val;
    }
    static SoundEffect getStarPentalDis()
    {
        return starPentalDis;
    }
    static void setStarPentalDis(SoundEffect val)
    {
        starPentalDis = val;
    }
    static SoundEffect getStarPentalExp()
    {
        return starPentalExp;
    }
    static void setStarPentalExp(SoundEffect val)
    {
        starPentalExp = val;
    }

    public static SpriteFont GetHeadingFont()
    {
        // Null if LoadContent stopped loading fonts before the third one.
        return fonts[2];
    }

    public static void PlayToggleSound(bool on, float volume, float pitch, float pan)
    {
        // Both toggle sounds start their pool search at slot 0, so the lowest free instance is
        // reused first.
        PlayPooled(on ? getStarPentalExp() : getStarPentalDis(), 0, volume, pitch, pan);
    }

    public static void PlayRotatingSound(float volume, float pitch, float pan)
    {
        // Calls during the cooldown are dropped rather than queued.
        if (bufferedTime > TimeSpan.Zero) return;
        PlayPooled(getStarPentalBg(), 0, volume, pitch, pan);
        rotatingIndex++;
        rotatingIndex %= soundPool[getStarPentalBg()].Length;
    }

    /// <summary>
    /// Plays the sound on the first pooled instance that is not already playing.
    /// </summary>
    private static void PlayPooled(SoundEffect effect, int start, float volume, float pitch, float pan)
    {
        // Throws if the effect has no pool; instances are created lazily on first use and kept for
        // reuse.
        SoundEffectInstance[] pool = soundPool[effect];
        for (int i = 0; i < pool.Length; i++)
        {
            // Wraps the search start, e.g. with start 3 in a pool of 4 the slots tried are 3, 0,
            // 1, 2.
            int index = (i + start) % pool.Length;
            if (pool[index] == null)
            {
                pool[index] = effect.CreateInstance();
            }
            // If every instance is still playing, the loop ends without playing anything, so at
            // most pool-size copies of one effect overlap.
            if (pool[index].State != SoundState.Playing)
            {
                pool[index].Volume = volume;
                pool[index].Pitch = pitch;
                pool[index].Pan = pan;
                pool[index].Play();
                return;
            }
        }
    }

    /// <summary>
    /// Changes the model's effects in place: lighting is only ever switched on, a null texture
    /// keeps the current one, and a zero diffuse vector keeps the current colour, so the method can
    /// add style but not remove it.
    /// </summary>
    public static void ApplyModelStyle(Model model, bool lighting, float alpha, Texture2D texture, Vector3 diffuse)
    {
        for (int i = 0, meshCount = model.Meshes.Count; i < meshCount; i++)
        {
            for (int j = 0, effectCount = model.Meshes[i].Effects.Count; j < effectCount; j++)
            {
                BasicEffect effect = model.Meshes[i].Effects[j] as BasicEffect;
                if (lighting)
                {
                    effect.EnableDefaultLighting();
                }
                if (effect.Alpha != alpha)
                {
                    effect.Alpha = alpha;
                }
                if (texture != null)
                {
                    effect.TextureEnabled = true;
                    effect.Texture = texture;
                }
                if (effect.DiffuseColor != diffuse && diffuse != Vector3.Zero)
                {
                    effect.DiffuseColor = diffuse;
                }
            }
        }
    }

    public static bool CanPlayOnline(SignedInGamer gamer)
    {
        // Trial mode blocks online play; otherwise the gamer must be signed in to Live and allowed
        // online sessions.
        return !Guide.IsTrialMode && gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions;
    }

    /// <summary>
    /// Constructor for the main game.
    /// </summary>
    public GameHost()
    {
        mgmt = new GraphicsDeviceManager(this);
        Content.RootDirectory = StringTable.Get(286210191);

        // The |= lets the program flag turn the frame timer on but never off.
        showFrameTimer |= Program.frameTimerFlag;
        if (showFrameTimer)
        {
            // Added first, so it sits at Components[0], which RenderScene relies on.
            Components.Add(new FrameTimer(this, TargetElapsedTime));
        }

        Components.Add(new TileBackdrop(this));
        Components.Add(new SpinningModel(this));
        PlayScene stage = new PlayScene(this);
        // Stored statically before being added, because LoadContent reads the stage's team
        // textures through GetStage.
        setStage(stage);
        Components.Add(stage);
        Components.Add(scoreMenu = new GameContext(this));


        // Any exception here, including the one thrown on purpose when the offline flag is set,
        // leaves liveAvailable false and the game runs without gamer services.
        try
        {
            //Generate components (which if it fails, means we don't have Xbox Live).
            if (Program.offlineFlag) throw new Exception(); //Disable Xbox Live toggle variable.
            Components.Add(new GamerServicesComponent(this));
            setLiveAvailable(true);

        }
        catch (Exception)
        {

        }

        //Create a nice and big window for the game to run in on Windows machines
        try
        {
            // MonoGame's OpenGL device cannot be created with multisampling on Mesa's software
            // renderer (Xvfb), where XNA would fall back, so multisampling stays off.
            mgmt.PreferMultiSampling = false;
            InputState.Enabled = false;

            // The 1920 by 1080 request is applied at once; if applying throws, the 1280 by 720
            // fallback is only stored as preferred, without ApplyChanges being called here.
            mgmt.PreferredBackBufferWidth = renderWidth = 1920;
            mgmt.PreferredBackBufferHeight = renderHeight = 1080;
            mgmt.ApplyChanges();
        }
        catch
        {
            mgmt.PreferredBackBufferWidth = renderWidth = 1280;
            mgmt.PreferredBackBufferHeight = renderHeight = 720;
        }

        Bootstrapper.Initialize(this);
    }

    /// <summary>
    /// Initializes our games components and sets the intended
    /// window as 1280x720
    /// </summary>
    protected override void Initialize()
    {
        var vp = GraphicsDevice.Viewport;
        // Initialize retries with a smaller size when the viewport is smaller than the requested
        // one. The small-window flag forces 800 by 450 even when 1280 by 720 would fit.
        if (vp.Height < renderHeight || vp.Width < renderWidth || Program.smallWindowFlag)
        {
            mgmt.PreferredBackBufferWidth = renderWidth = 1280;
            mgmt.PreferredBackBufferHeight = renderHeight = 720;
            if (Program.smallWindowFlag)
            {
                mgmt.PreferredBackBufferWidth = renderWidth = 800;
                mgmt.PreferredBackBufferHeight = renderHeight = 450;
            }

            // ApplyChanges runs only when a size change was made, so a viewport that already fits
            // keeps the constructor's size.
            mgmt.ApplyChanges();
        }


        base.Initialize();
    }

    /// <summary>
    /// LoadContent will be called once per game and is the place to load
    /// all of your content.
    /// </summary>
    protected override void LoadContent()
    {
        setRing1Tex(Content.Load<Texture2D>(StringTable.Get(286210157)));
        setRing2Tex(Content.Load<Texture2D>(StringTable.Get(286210173)));
        setRing1(Content.Load<Model>(StringTable.Get(286210123)));
        setRing2(Content.Load<Model>(StringTable.Get(286210132)));
        setRing3(Content.Load<Model>(StringTable.Get(286210081)));
        // The enemy model gets lighting, full opacity, the stage's neutral team texture and white
        // diffuse; the player model keeps its own texture.
        ApplyModelStyle(GetEnemyModel(), true, 1f, GetStage().TeamTextures[Expression.Neutral], Vector3.One);
        ApplyModelStyle(GetPlayerModel(), true, 1f, null, Vector3.One);
        mainTheme = Content.Load<Song>(StringTable.Get(286210101));
        mainTheme2 = Content.Load<Song>(StringTable.Get(286210053));
        slideTheme = Content.Load<Song>(StringTable.Get(286210068));
        saveIcon = Content.Load<Texture2D>(StringTable.Get(286210533));
        // The save icon is scaled by 1.5 unless the render height is exactly 720. It is square and
        // centred at 10 percent across and 90 percent down the screen.
        int width = (int)(saveIcon.Width * (renderHeight == 720 ? 1f : 1.5f));
        // For a 64-pixel icon at 1920 by 1080 the width becomes 96 and the box starts at (144,
        // 924), putting its centre at (192, 972).
        saveIconBounds = new Rectangle((int)(renderWidth * 0.1f - width / 2f), (int)(renderHeight * 0.9f - width / 2f),
            width, width);
        int i;
        for (i = 0; i < mainThemeOrder.Length; i++)
        {
            // Every fifth entry is the slide theme and the rest alternate, giving main, main,
            // main2, main, slide, main, main2, main, main2, slide for indices 0 to 9.
            mainThemeOrder[i] = ((i + 1) % 5 == 0) ? slideTheme : (((i == 0) || (i + 1) % 2 == 0) ? mainTheme : mainTheme2);
        }

        setStarPentalDis(Content.Load<SoundEffect>(StringTable.Get(286210549)));
        setStarPentalExp(Content.Load<SoundEffect>(StringTable.Get(286210500)));
        setStarPentalBg(Content.Load<SoundEffect>(StringTable.Get(286210519)));

        setBomb(Content.Load<SoundEffect>(StringTable.Get(286210464)));
        setObBoom(Content.Load<SoundEffect>(StringTable.Get(286210480)));
        setPickup(Content.Load<SoundEffect>(StringTable.Get(286210495)));

        setHyperSpaceCollect(Content.Load<SoundEffect>(StringTable.Get(286210442)));
        setHyperSpaceInsert(Content.Load<SoundEffect>(StringTable.Get(286210458)));
        setHyperSpaceDisappear(Content.Load<SoundEffect>(StringTable.Get(286210409)));
        setHum(Content.Load<SoundEffect>(StringTable.Get(286210427)));

        // Sizes bound how many copies of each effect overlap: six for the rotating sound and four
        // for each toggle sound. Add throws if LoadContent runs a second time, since the keys are
        // already present.
        soundPool.Add(getStarPentalBg(), new SoundEffectInstance[6]);
        soundPool.Add(getStarPentalDis(), new SoundEffectInstance[4]);
        soundPool.Add(getStarPentalExp(), new SoundEffectInstance[4]);

        for (i = 0; i < fonts.Length; i++)
        {
            try
            {
                // Each name is the looked-up base name followed by a number from 1 to 4.
                fonts[i] = Content.Load<SpriteFont>(StringTable.Get(286210378) + (i + 1));
            }
            catch
            {
                break;
            }
        }

        //create both render targets (a sample count of 1 was no multisampling in XNA; MonoGame
        //wants 0 for that)
        var viewport = GraphicsDevice.Viewport;
        Camera.Current = new Camera(viewport.AspectRatio);
        // Both names refer to one target whose height is fixed at 1080 and whose width follows the
        // viewport's aspect ratio, e.g. 1920 for 16:9, whatever the back buffer size.
        renderTarget1 = renderTarget2 = new RenderTarget2D(GraphicsDevice, (int)(GraphicsDevice.Viewport.AspectRatio * 1080), 1080, false,
            SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.DiscardContents);
        // Matches the first target's size so both views are composited at the same scale.
        blurTarget1 = new RenderTarget2D(GraphicsDevice, renderTarget2.Width, renderTarget2.Height, false, SurfaceFormat.Color, DepthFormat.Depth24,
            0, RenderTargetUsage.DiscardContents);

        sprites = new SpriteBatch(GraphicsDevice);

        //load the font for reuse
        scoreMenu.SetFont(GameHost.fonts[2]);
        scoreFont = GameHost.fonts[0];
        SpriteFont buttonFont = Content.Load<SpriteFont>(StringTable.Get(286210395));

        ScoreEntry.Initialize(this);

        //create the menu over the game
        SetOverlay(new StageSelectScreen(ButtonCode.None, true, Content.Load<Texture2D>(StringTable.Get(286210350)), fonts[1], scoreMenu));

        SaveSlotScreen.Initialize(this);

        base.LoadContent();

        // The stage starts and the title screen is pushed only after all components have loaded
        // their content.
        GetStage().Start(null);
        scoreMenu.AddScreen(new TitleScreen(this, scoreMenu.GetFont(), fonts[1], buttonFont, fonts[0]), null);
    }

    bool exitConfirmShown = false;
    protected override void Update(GameTime gameTime)
    {
        if (bufferedTime > TimeSpan.Zero) bufferedTime -= gameTime.ElapsedGameTime;

        // When the menu stack is empty the music stops and an exit confirmation runs once; the
        // flag keeps later updates from opening another.
        if (scoreMenu.GetScreenCount() < 1 && !exitConfirmShown)
        {
            exitConfirmShown = true;
            MediaPlayer.Stop();
            SaveSlotScreen.GetSession().Run(new ConfirmDialog(Exit), true);
        }

        setUpdateStarted(true);
        // The back buffer height is read on the first Update only and later shown in the frame
        // timer text.
        if (localScreenHeight == 0)
            localScreenHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;


        if (showScore)
        {
            // The post-decrement checks trial mode every sixth update: skipShow is reset to 5 and
            // the check fires when it has counted back to 0. Once trial mode is off, the cooldown
            // is extended, the overlay scrolls by -1 and the check stops for good.
            if (skipShow-- <= 0)
            {
                showScore = Guide.IsTrialMode;
                skipShow = 5;
                if (!showScore)
                {
                    ExtendCooldown();
                    GetOverlay().ScrollBy(-1);
                }
            }
        }

        //start a timer for playing a background loop
        if (mainThemeDuration <= TimeSpan.Zero)
        {
            //start new music
            if (MainMenuScreen.Instance.GetVolume() > 0 && MediaPlayer.GameHasControl && MediaPlayer.State != MediaState.Playing)
            {
                // Reached only when volume is above zero, the game controls the media player and
                // nothing is playing; the pre-increment wraps from index 9 back to 0.
                if (++mainThemeState >= mainThemeOrder.Length) //pick the next track
                {
                    mainThemeState = 0;
                }
                if (MediaPlayer.Volume != MainMenuScreen.Instance.GetVolume()) MediaPlayer.Volume = MainMenuScreen.Instance.GetVolume();
                MediaPlayer.IsRepeating = false;
                MediaPlayer.Play(mainThemeOrder[mainThemeState]);
                // The next check comes one second after the track's remaining time, treating any
                // remainder under half a second as half a second.
                mainThemeDuration = TimeSpan.FromSeconds(1 + System.Math.Max(0.5, (mainThemeOrder[mainThemeState].Duration - MediaPlayer.PlayPosition).TotalSeconds));
            }
            else
            {
                // When no track can start, the timer is rearmed instead.
                float seconds = 3.5f;
                if (MediaPlayer.Queue.ActiveSong != null && MainMenuScreen.Instance.GetVolume() > 0)
                {
                    // Waits three quarters of the active song's remaining time, e.g. 40 s left
                    // gives 30 s, plus one second; the default 3.5 s gives 4.5 s, and the floor
                    // keeps every wait at 2 s or more.
                    seconds = (float)(0.75 * (MediaPlayer.Queue.ActiveSong.Duration - MediaPlayer.PlayPosition).TotalSeconds);
                }
                mainThemeDuration = TimeSpan.FromSeconds(System.Math.Max(1f, seconds) + 1f);
            }
        }
        else
        {
            mainThemeDuration -= gameTime.ElapsedGameTime;
        }

        base.Update(gameTime);

        // Presence is pushed only when the mode changed since the last push; lastSetPresence is
        // updated before the attempt, so a failure is not retried until the mode changes again,
        // and a change to presenceValue alone pushes nothing.
        if (lastSetPresence != presenceMode)
        {
            lastSetPresence = presenceMode;
            try
            {
                foreach (SignedInGamer sig in Gamer.SignedInGamers)
                {
                    sig.Presence.PresenceMode = presenceMode;
                    sig.Presence.PresenceValue = presenceValue;
                }
            }
            catch
            {
                //if you don't have xbox live then you get here and you fail
            }

        }
    }

    /// <summary>
    /// Takes time to appropriately split the frames will be
    /// on screen splitt version
    /// </summary>
    /// <param name="gameTime"></param>
    protected override void Draw(GameTime gameTime)
    {
        RenderScene(gameTime);
    }

    private void RenderScene(GameTime gameTime)
    {
        framestart = !framestart;
        // Every component draws twice per frame, first into renderTarget2 with IsFirstEye true and
        // then into blurTarget1 with it false, each pass starting from a black clear.
        for (int g = 0; g < 2; g++) {
            setFirstEye(g == 0);
            RenderTarget2D target = IsFirstEye() ? renderTarget2 : blurTarget1;
            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
        GraphicsDevice.SetRenderTarget(null);

        Rectangle first = new Rectangle(0, 0, renderWidth, renderHeight);
        Rectangle second = first;
        bool split = false;
        bool localOnly = false;
        // None, Network and Arcade show one full-screen view per frame; Horizontal stacks the
        // views, Vertical and Double put them side by side, and any other mode overlays both full
        // screen.
        if (MainMenuScreen.Instance.GetDifficulty() == Difficulty.None || MainMenuScreen.Instance.GetDifficulty() == Difficulty.Network || MainMenuScreen.Instance.GetDifficulty() == Difficulty.Arcade)
        {
            localOnly = true;
        }
        else if (MainMenuScreen.Instance.GetDifficulty() == Difficulty.Horizontal)
        {
            split = true;
            // E.g. at a height of 1080 both halves are 540 high, with the second starting at Y
            // 540.
            second.Height = first.Height = first.Height / 2;
            second.Y += second.Height;
        }
        else if (MainMenuScreen.Instance.GetDifficulty() == Difficulty.Vertical || MainMenuScreen.Instance.GetDifficulty() == Difficulty.Double)
        {
            split = true;
            second.Width = first.Width = first.Width / 2;
            // Vertical puts the second view on the right; Double swaps the sides, putting the
            // first view on the right.
            if (MainMenuScreen.Instance.GetDifficulty() == Difficulty.Vertical)
                second.X += second.Width;
            else
                first.X += first.Width;
        }

        sprites.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        // The first view is drawn opaque, tinted with the menu's entry colour for it.
        if (!localOnly || framestart) sprites.Draw(renderTarget2, first, MainMenuScreen.Instance.GetEntryColor(true));

        if (saveIconFrames > 0)
        {
            saveIconFrames--;
            // The count is already decremented, so a three-frame flash draws at alpha 1, 2/3 and
            // 1/3.
            float alpha = System.Math.Min(1f, (1 + saveIconFrames) / 3f);
            // The batch is immediate, so the overlay alone is blended by its alpha.
            sprites.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            sprites.Draw(saveIcon, saveIconBounds, Color.White * alpha);
            sprites.GraphicsDevice.BlendState = BlendState.Opaque;
        }
        // Only in the full-screen two-view mode is the batch restarted with additive blending, so
        // the second view is added on top of the first; in split modes it is drawn opaque into its
        // own rectangle.
        if (!split && !localOnly)
        {
            sprites.End();
            sprites.Begin(SpriteSortMode.Immediate, BlendState.Additive);
        }
        if (!localOnly || !framestart) sprites.Draw(blurTarget1, second, MainMenuScreen.Instance.GetEntryColor(false));

        if (showFrameTimer)
        {
            // The overlay reads Components[0] as the timer. This holds only because the
            // constructor adds FrameTimer first when showFrameTimer is set.
            FrameTimer timer = Components[0] as FrameTimer;
            // Shows the slow-frame ratio as a whole percentage, one of two strings chosen by Live
            // availability, and the back buffer height taken on the first Update.
            string render = (int)(timer.GetSlowFrameRatio() * 100) + (GameHost.IsConnected() ? StringTable.Get(286210315) : StringTable.Get(286210307)) + localScreenHeight;
            sprites.DrawString(scoreFont, render, fpsPosition,
                Color.White, 0, Vector2.Zero, 0.75f, SpriteEffects.None, 0);
        }

        MenuItem.DrawAll();
        sprites.End();
        //reset blend state
        sprites.GraphicsDevice.BlendState = BlendState.AlphaBlend;
    }

    static StageSelectScreen overlay;
    public static StageSelectScreen GetOverlay()
    {
        return overlay;
    }
    static void SetOverlay(StageSelectScreen val)
    {
        overlay = val;
    }


    public static List<FriendGamer> GetFilteredFriends(SignedInGamer current, string specificFriend)
    {
        List<FriendGamer> all = new List<FriendGamer>();
        try
        {
            // If reading friends throws, including when current is null, the list comes back
            // empty; if filtering throws, it comes back partly filtered.
            all.AddRange(current.GetFriends());

            //pick random friend (or use specified friend)

            if (specificFriend == null || specificFriend.Length <= 0)
            {
                //clean up offline friends
                for (int i = all.Count - 1; i >= 0 && all.Count > 25; i--)
                {
                    // With no name given, random offline friends are removed while more than 25
                    // remain, with at most as many picks as the list first had.
                    int pick = random.Next(all.Count - 1);
                    if (!all[pick].IsOnline)
                    {
                        all.RemoveAt(pick);
                    }
                }
                //shrink the list
                while (all.Count > 16)
                {
                    // The list is then cut at random to 16, removing online and offline friends
                    // alike.
                    all.RemoveAt(random.Next(all.Count - 1));
                }
            }
            else
            {
                // With a name, only friends whose gamertag matches it exactly, including letter
                // case, are kept.
                for (int i = all.Count - 1; i >= 0; i--)
                {
                    if (all[i].Gamertag != specificFriend)
                    {
                        all.RemoveAt(i);
                    }
                }
            }


        }
        catch (Exception)
        {
            //don't pull up friends
        }
        return all;
    }
}
