/*
 * Runs one round of play on the PinballTable held by a ScoreEntry. The constructor resets that
 * table and switches the shared stage to the entry. LoadContent has to run before HandleInput and
 * Update, because both of them use the pause menu it creates. HandleInput turns button presses
 * into ball launches, opens the pause menu, and passes stick and keyboard directions to
 * MoveFlippers for one or two players. Update aims the camera, advances the table, and turns each
 * table event into sound, rumble and a stage notification. It then ends the round either by
 * quitting or by pushing a ResultsScreen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

internal sealed class GameplayScreen : GameScreen
{
    /// <summary>
    /// Supplies the table through Stage and the Rank used for presence, and is passed on to
    /// ResultsScreen when the round finishes.
    /// </summary>
    private readonly ScoreEntry entry;

    /// <summary>
    /// When this is set, the second pad moves flippers with the false flag, and rumble from events
    /// whose IsNew is false goes to this pad.
    /// </summary>
    public System.Nullable<PlayerIndex> secondPlayer = null;
    private Texture2D whiteTexture;
    private Texture2D redTexture, blueTexture;
    private PauseMenuScreen pauseMenu;
    /// <summary>
    /// Zero means the distance has not been computed yet; Update fills it in on the first focused
    /// frame.
    /// </summary>
    private Vector3 cameraPosition = Vector3.Zero;

    public GameplayScreen(ScoreEntry scoreEntry)
    {
        this.entry = scoreEntry;
        this.entry.Stage.Reset();
        GameHost.GetStage().ChangeLevel(scoreEntry);
        GameHost.GetStage().IsStarted = true;
        cameraPosition = Vector3.Zero;

        GameHost.GetHitSound().Play();
        this.SetTransitionOffTime(TimeSpan.FromMilliseconds(600.0));
    }

    /// <summary>
    /// Every gameplay frame aims the camera from cameraPosition at this fixed point.
    /// </summary>
    private static readonly Vector3 cameraTarget = Vector3.UnitZ * 0.75f;

    private PinballTable Table()
    {
        return this.entry.Stage;
    }

    public override void LoadContent()
    {
        this.whiteTexture = new Texture2D(GetScreenManager().GraphicsDevice, 1, 1);
        this.whiteTexture.SetData<Color>(new Color[] { Color.White });
        this.redTexture = new Texture2D(this.GetScreenManager().GraphicsDevice, 1, 1);
        this.redTexture.SetData<Color>(new Color[] { Color.Lerp(Color.White, Color.Red, 0.3f) });
        this.blueTexture = new Texture2D(this.GetScreenManager().GraphicsDevice, 1, 1);
        this.blueTexture.SetData<Color>(new Color[] { Color.Lerp(Color.White, Color.Blue, 0.3f) });
        this.pauseMenu = new PauseMenuScreen(this.GetScreenManager().GetFont());
        base.LoadContent();
    }

    public override void HandleInput(InputState input)
    {
        // Input is ignored while the screen is transitioning on or off.
        if (this.GetTransitionPosition() > 0.0f)
            return;

        // Each input query below can rewrite player through its out parameter, so later checks use
        // the pad that actually pressed.
        var player = this.GetControllingPlayer().Value;
        Selector selected;
        // A ball can be launched only while balls remain and the table is not complete.
        if (this.Table().GetBallsRemaining() > 0 && !this.Table().IsComplete())
        {
            selected = null;
            // Confirm launches from the first flipper, unless Start was pressed at the same time.
            if (input.IsConfirmPressed((PlayerIndex?)player, out player) && !input.IsButtonPressed(Buttons.Start, (PlayerIndex?)player, out player))
            {
                selected = Table().Flippers[0];
            }
            else if (input.IsButtonPressed(Buttons.RightTrigger, (PlayerIndex?)player, out player))
            {
                // The right trigger picks the last flipper whose left flag is set and whose right
                // flag is not; the loop keeps overwriting selected, so later matches win.
                foreach (Selector flipper in Table().Flippers)
                    if (flipper.isLeftSide && !flipper.isRightSide)
                        selected = flipper;
            }
            else if (input.IsButtonPressed(Buttons.LeftTrigger, (PlayerIndex?)player, out player))
            {
                // The left trigger picks the last flipper that has both side flags set.
                foreach (Selector flipper in Table().Flippers)
                    if (flipper.isLeftSide && flipper.isRightSide)
                        selected = flipper;
            }

            if (selected != null)
            {
                GameHost.GetJumpSound().Play();
                Table().LaunchBall(selected);
                Bootstrapper.Rumble(player, 0.8f, 0.25f);
            }
        }

        // A gamepad that disconnects also opens the pause menu, and it opens only when the menu's
        // state is not Active.
        if ((input.ConnectedPads[(int)player] && !input.GamePadStates[(int)player].IsConnected) || input.IsCancelPressed((PlayerIndex?)player, out player) || input.IsButtonPressed(Buttons.Start, (PlayerIndex?)player, out player))
        {
            if (pauseMenu.GetScreenState() != ScreenState.Active)
            {
                GameHost.GetCoinSound().Play();
                GetScreenManager().AddScreen(pauseMenu, player);
                Bootstrapper.Rumble(player);
            }
        }

        GamePadState pad = input.GamePadStates[(int)GetControllingPlayer().Value];
        // Sticks are mirrored in X so that a stick pushed left gives +X, matching A and the Left
        // arrow. Because nothing clamps the sum, a full stick plus a key can reach length 2.
        Table().MoveFlippers(MirrorX(pad.ThumbSticks.Left) + ReadWasdKeys(input.KeyboardStates[(int)player]), MirrorX(pad.ThumbSticks.Right) + ReadArrowKeys(input.KeyboardStates[(int)player]), true);
        if (secondPlayer.HasValue)
        {
            pad = input.GamePadStates[(int)secondPlayer.Value];
            // The second pad gets only stick input, with the final flag set to false.
            this.Table().MoveFlippers(MirrorX(pad.ThumbSticks.Left), MirrorX(pad.ThumbSticks.Right), false);
        }

        base.HandleInput(input);
    }

    internal static Vector2 MirrorX(Vector2 value)
    {
        return new Vector2(-value.X, value.Y);
    }

    private Vector2 ReadArrowKeys(KeyboardState keyboard)
    {
        // Left plus Up gives (1,1), which is normalized to about (0.707, 0.707). Left plus Right
        // cancels to zero, and the zero check keeps Normalize away from a zero-length vector.
        Vector2 direction = new Vector2((keyboard.IsKeyDown(Keys.Left) ? 1 : 0) - (keyboard.IsKeyDown(Keys.Right) ? 1 : 0), (keyboard.IsKeyDown(Keys.Up) ? 1 : 0) - (keyboard.IsKeyDown(Keys.Down) ? 1 : 0));
        if (direction != Vector2.Zero)
            direction.Normalize();
        return direction;
    }

    private Vector2 ReadWasdKeys(KeyboardState keyboard)
    {
        Vector2 direction = new Vector2((keyboard.IsKeyDown(Keys.A) ? 1 : 0) - (keyboard.IsKeyDown(Keys.D) ? 1 : 0), (keyboard.IsKeyDown(Keys.W) ? 1 : 0) - (keyboard.IsKeyDown(Keys.S) ? 1 : 0));
        if (direction != Vector2.Zero)
            direction.Normalize();
        return direction;
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // The table advances only while this screen has focus and is not exiting, so an open pause
        // menu freezes play.
        if (!otherScreenHasFocus && !this.IsExiting())
        {
            // The distance fits the board plus margins of two flipper scales across and 1.5
            // flipper scales down. It is computed once and then kept.
            if (cameraPosition == Vector3.Zero)
                cameraPosition = new Vector3(0.0f, 0.0f, Camera.Current.GetFitDistance(Table().BoardWidth + Table().Flippers[0].scale * 2.0f, Table().BoardHeight + Table().Flippers[0].scale * 1.5f));

            Camera.Current.LookAt(cameraPosition, cameraTarget);

            GameHost.presenceValue = 1 + entry.Rank;
            GameHost.presenceMode = this.secondPlayer.HasValue ? GamerPresenceMode.CoOpLevel : GamerPresenceMode.Level;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float volume, pan;

            foreach (var tableEvent in this.Table().Update(elapsed))
            {
                // Volume rises as the ball nears Z = 0. Z = 0 gives 1.0 and Z equal to BoardDepth
                // gives 0.6; Min caps negative Z at 1.0.
                volume = Math.Min(1.0f, 0.6f + 0.4f * (1.0f - tableEvent.Ball.Position.Z / this.Table().BoardDepth));
                // Pan maps X across the board to between -0.5 and 0.5, scaled by volume. For
                // example, X = 0 at volume 1 gives -0.5 and the board's midpoint gives 0.
                pan = (tableEvent.Ball.Position.X / this.Table().BoardWidth - 0.5f) * volume;

                if (tableEvent.Kind == PinballTable.TableEvent.ImpactKind.Flipper)
                {
                    // IsNew chooses the first player's pad, IsPending chooses the strong motor,
                    // and Hits scales the strength.
                    this.Rumble(tableEvent.IsNew, tableEvent.IsPending, (int)tableEvent.Hits);
                    GameHost.PlayToggleSound(true, volume, 0.0f, pan);
                }
                else if (tableEvent.Kind == PinballTable.TableEvent.ImpactKind.Panel)
                {
                    GameHost.PlayToggleSound(false, volume, -0.5f, pan);
                }
                else if (tableEvent.Kind == PinballTable.TableEvent.ImpactKind.Wall)
                {
                    // Pitch follows ball speed and is capped at 1.0 once it reaches 5.
                    GameHost.PlayToggleSound(false, volume, Math.Min(1.0f, tableEvent.Ball.GetSpeed() / 5.0f), pan);
                }

                // Every event is forwarded to the stage, whatever its kind.
                GameHost.GetStage().HandleTableEvent(tableEvent);
            }
        }

        // Quitting from the pause menu ends the round without a results screen.
        if (pauseMenu.IsQuitChosen())
            this.Finish(false);
        else if (!this.Table().IsComplete() && (this.Table().GetTimeLeft() == 0.0f || (!this.Table().HasBallsInPlay() && this.Table().GetBallsRemaining() < 1 && !this.Table().AllTargetsHit())) || this.Table().IsDone())
            this.Finish(true);

        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    private void Rumble(bool firstPlayer, bool strong, int hits)
    {
        // A float division, so 3 hits give 0.6, and 5 or more hits give 1.0.
        float intensity = Math.Min(1.0f, hits / 5.0f);
        // Events go to the controlling player unless they are not first-player events and a second
        // player exists.
        var player = firstPlayer || !secondPlayer.HasValue ? GetControllingPlayer().Value : secondPlayer.Value;
        float leftMotor = 0.1f;
        float rightMotor = 0.1f;

        // Only one motor is boosted and the other stays at 0.1. Strong gives a left motor between
        // 0.4 and 0.75; otherwise the right motor runs between 0.32 and 0.65. With 3 hits the
        // strong left motor is 0.61.
        if (strong)
            leftMotor = 0.4f + 0.35f * intensity;
        else
            rightMotor = 0.32f + 0.33f * intensity;

        // Duration is RumbleDuration times (1 + intensity), so it is at most twice the base.
        float duration = (float)(Bootstrapper.RumbleDuration.TotalMilliseconds + Bootstrapper.RumbleDuration.TotalMilliseconds * intensity);
        Bootstrapper.Rumble(player, TimeSpan.FromMilliseconds(duration), leftMotor, rightMotor);
    }

    private void Finish(bool showResults)
    {
        // The stage is marked as stopped before the results screen is pushed or this screen exits.
        GameHost.GetStage().IsStarted = false;
        if (showResults)
            GetScreenManager().AddScreen(new ResultsScreen(this.entry, GetControllingPlayer().GetValueOrDefault(), secondPlayer, GetScreenManager()), GetControllingPlayer());
        ExitScreen();
    }
}
