/*
 * Runs the stage-select screen: three columns of LevelItem tiles, one per level kind 0, 1 and 2,
 * of which only the shown column sits in the menu entries list. Left and right change
 * selectedKind, and ShowSelectedKind saves the old column's selection, swaps the entries and
 * starts a timed transition. Update counts that timer down, fades and retitles the title and
 * banner billboards, and calls LayoutItems, which eases every moving tile toward its column's
 * target. Draw2 renders selection markers, models, icons and medals around the tiles, then the
 * tiles and billboards, and confirming a cleared tile pushes a gameplay or player-ready screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

// ReSharper disable InconsistentNaming

internal sealed class StageSelectScreen : TransitionScreen
{
    /// <summary>
    /// Indexed by level kind: 0 first, 1 second, 2 third; ButtonCode values are cast to these
    /// indexes throughout.
    /// </summary>
    private readonly LevelItem[][] itemGroups;
    private readonly Texture2D hintTexture;
    /// <summary>
    /// Column chosen by input; shownKind is the column whose tiles are currently in the menu
    /// entries.
    /// </summary>
    private ButtonCode selectedKind;
    public readonly bool isSinglePlayer;
    /// <summary>
    /// One billboard reused for every tile: DrawItem moves it and sets its alpha before each draw.
    /// It can use itemSize and itemNormal because static fields are initialised before any instance
    /// field.
    /// </summary>
    public readonly Billboard selectionMarker = new Billboard(Vector3.Zero, itemSize.X * 1.05f, itemSize.Y * 1.05f, itemNormal, false, true);

    /// <summary>
    /// Evaluates to (8, 2): tile width 8 and height 2 in world units; rows are spaced at 1.2 times
    /// the height, 2.4.
    /// </summary>
    private static readonly Vector2 itemSize = 2 * new Vector2(4f, 1f);
    private static readonly Vector3 itemNormal = Vector3.Normalize(new Vector3(-0.8f, 0f, -1.5f));
    private static readonly Vector3 medalStart = new Vector3(-3.08f, 0.725f, 0f);
    private static readonly Vector3 iconShift = Vector3.Normalize(new Vector3(-0.1f, 0.02f, 1f));
    private static readonly TimeSpan transitionDuration = TimeSpan.FromMilliseconds(450d);
    /// <summary>
    /// Turns models about Y so they face the same way as the tiles' normal.
    /// </summary>
    private static readonly Matrix itemRotation = Matrix.CreateRotationY((float)Math.Atan2(itemNormal.X, itemNormal.Z));
    private static readonly Matrix iconScale = Matrix.CreateScale(0.14f);
    private static readonly Matrix medalScale = Matrix.CreateScale(0.56f);

    /// <summary>
    /// Builds every column's tiles with the marker texture's pixel size as their face size, then
    /// loads fonts and textures and creates the title, banner and hint billboards; ShowSelectedKind
    /// at the end fills the menu with the starting column.
    /// </summary>
    public StageSelectScreen(ButtonCode kind, bool singlePlayer, Texture2D markerTexture, SpriteFont font, GameContext context)
    {
        SetScreenManager(context);
        this.selectionMarker.SetTexture(markerTexture);
        selectedKind = kind;
        isSinglePlayer = singlePlayer;

        Point size = new Point(markerTexture.Width, markerTexture.Height);
        // Per-column saved selection; -1 marks a column not yet shown and is read as 0 by
        // ShowSelectedKind.
        this.savedSelection = new[] { -1, -1, -1 };

        // The three arrays already exist here because instance field initialisers run before the
        // constructor body.
        this.itemGroups = new[]
            {
                this.firstItems,
                this.secondItems,
                this.thirdItems
            };
        foreach (LevelItem[] group in this.itemGroups)
        {
            for (int index = 0; index < group.Length; index++)
            {
                // Each group is matched to its slot array by reference, so tile index lines up
                // with slot index in that array.
                group[index] = new LevelItem(
                    (group == this.firstItems ? ScoreEntry.FirstSlots : group == this.secondItems ? ScoreEntry.SecondSlots : ScoreEntry.ThirdSlots)[index],
                    index,
                    size)
                          {
                              Font = font
                          };
                group[index].SetSize(itemSize * 1.01f);
                group[index].SetDirection(itemNormal);
            }
        }

        SpriteFont titleFont = context.Game.Content.Load<SpriteFont>(@"Fonts\TotalTitanium2");
        this.titleBillboard = new TextBillboard(
            context.GraphicsDevice,
            titleFont,
            titleFont.MeasureString("Offensive Buildings"),
            new Vector3(1.1f, 1.6f, -6.2f),
            3.0f,
            0.57f,
            -Vector3.UnitZ - Vector3.UnitX / 3,
            false,
            true);

        this.bannerTextures[0] = context.Game.Content.Load<Texture2D>(@"Scrolls\DeakieInAmazing");
        this.bannerTextures[1] = context.Game.Content.Load<Texture2D>(@"Scrolls\DeakieInPhenominal");
        this.bannerTextures[2] = context.Game.Content.Load<Texture2D>(@"Scrolls\Cantglass");

        this.bannerBillboard = new TextBillboard(
            context.GraphicsDevice,
            titleFont,
            2.5f * new Vector2(this.bannerTextures[0].Width, this.bannerTextures[0].Height),
            new Vector3(1.1f, -1.6f, -6.2f),
            2.0f,
            0.5f,
            this.titleBillboard.GetNormal(),
            false,
            true);

        this.hintTexture = context.Game.Content.Load<Texture2D>(@"Textures\Death");
        this.hintBillboard = new Billboard(
            Vector3.Zero,
            1.95f,
            0.95f,
            -Vector3.UnitZ - Vector3.UnitX / 5,
            false,
            true);
        this.hintBillboard.SetTexture(this.hintTexture);
        // The hint starts hidden; Update fades it in only while CanSave holds.
        this.hintBillboard.SetAlpha(0f);

        ShowSelectedKind();
    }

    private readonly LevelItem[] firstItems = new LevelItem[ScoreEntry.FirstSlots.Length];
    private readonly LevelItem[] secondItems = new LevelItem[ScoreEntry.SecondSlots.Length];
    private readonly LevelItem[] thirdItems = new LevelItem[ScoreEntry.ThirdSlots.Length];
    private readonly Texture2D[] bannerTextures = new Texture2D[3];
    /// <summary>
    /// Counts down in fixed 1/60 s steps in Update; while positive, column input is blocked and the
    /// other columns are laid out and drawn.
    /// </summary>
    private TimeSpan transitionTime = TimeSpan.Zero;
    private Vector3 cameraOffset = Vector3.Zero;
    /// <summary>
    /// -1 matches no real state, so the first Update that sees TransitionOn runs the entry setup.
    /// </summary>
    private ScreenState lastLoadState = (ScreenState)(-1);

    /// <summary>
    /// -1 means nothing is shown yet, so the first ShowSelectedKind saves no selection and fills
    /// the menu.
    /// </summary>
    private ButtonCode shownKind = (ButtonCode)(-1);
    /// <summary>
    /// The column neither shown nor being switched to; it is left out of drawing during a
    /// transition.
    /// </summary>
    private ButtonCode idleKind = (ButtonCode)(-1);
    private int[] savedSelection;
    /// <summary>
    /// True when every column-0 tile is cleared with a positive score; recomputed on each focused
    /// Update.
    /// </summary>
    private bool firstColumnComplete;

    public bool IsFirstColumnComplete()
    {
        return this.firstColumnComplete;
    }

    private void SetFirstColumnComplete(bool value)
    {
        this.firstColumnComplete = value;
    }

    private readonly TextBillboard bannerBillboard;
    private readonly Billboard hintBillboard;
    private readonly TextBillboard titleBillboard;
    /// <summary>
    /// Start index for ScrollBy, also set to the index of the last confirmed tile.
    /// </summary>
    private int cursorIndex;

    public int CountItems()
    {
        return GetMenuEntries().Count;
    }

    /// <summary>
    /// Assumes the menu is non-empty and holds LevelItems.
    /// </summary>
    public ScoreEntry GetCurrentEntry()
    {
        return (GetMenuEntries()[GetSelectedIndex()] as LevelItem).Level;
    }

    /// <summary>
    /// Looks only in the column of entry.Kind; when select is set and that column is the chosen
    /// one, the match becomes the menu selection. Returns the tile's cleared flag and throws if the
    /// entry is not in its column.
    /// </summary>
    public bool IsLevelAvailable(ScoreEntry entry, bool select)
    {
        var items = this.itemGroups[(int)entry.Kind];
        for (int index = 0; index < items.Length; index++)
        {
            if (items[index].Level == entry)
            {
                if (select && entry.Kind == this.selectedKind)
                {
                    SetSelectedIndex(index);
                }
                return items[index].IsCleared();
            }
        }
        throw new Exception("LayoutChimney index not found.");
    }

    /// <summary>
    /// Uncleared tiles only play a sound, and locked levels in trial mode open the purchase screen.
    /// Otherwise kinds 0 and 2 start gameplay directly, kind 1 goes through the player-ready
    /// screen, and the base call adds the rumble.
    /// </summary>
    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        LevelItem item = GetMenuEntries()[index] as LevelItem;
        if (!item.IsCleared())
        {
            GameHost.PlayRotatingSound(1f, 0f, 0f);
            return;
        }

        if (Guide.IsTrialMode && !item.Level.IsUnlocked())
        {
            GetScreenManager().AddScreen(new TrialPurchaseScreen(GetScreenManager()), player);
            return;
        }

        cursorIndex = index;

        ScoreEntry entry = item.Level;
        if ((int)entry.Kind == 0 || entry.Kind == (ButtonCode)2)
        {
            GetScreenManager().AddScreen(new GameplayScreen(entry), GetControllingPlayer());
        }
        else if (entry.Kind == (ButtonCode)1)
        {
            GetScreenManager().AddScreen(new PlayerReadyScreen(GetScreenManager(), entry), GetControllingPlayer().Value);
        }

        base.OnItemConfirm(index, player);
    }

    /// <summary>
    /// Saves the current column's selection first, even when the column is unchanged, so a repeated
    /// call still records it.
    /// </summary>
    private void ShowSelectedKind()
    {
        if ((int)this.shownKind >= 0)
        {
            this.savedSelection[(int)this.shownKind] = GetSelectedIndex();
        }

        if (this.shownKind == this.selectedKind)
        {
            return;
        }

        // A column switch lasts twice the entry transition, 0.9 s, about 54 updates at 1/60 s
        // each; Update's title fade reaches zero at its midpoint.
        this.transitionTime = TimeSpan.FromSeconds(transitionDuration.TotalSeconds * 2);

        // idleKind is the third column, neither the shown nor the new one; e.g. going from 1
        // to 0 gives 2. Draw2 skips the idle column during transitions.
        if ((int)this.selectedKind == 0)
        {
            this.idleKind = (ButtonCode)(this.shownKind == (ButtonCode)1 ? 2 : 1);
        }
        else if (this.selectedKind == (ButtonCode)1)
        {
            this.idleKind = (ButtonCode)((int)this.shownKind == 0 ? 2 : 0);
        }
        else
        {
            this.idleKind = (ButtonCode)(this.shownKind == (ButtonCode)1 ? 0 : 1);
        }
        this.shownKind = this.selectedKind;

        // The menu holds only the chosen column, so base navigation and GetSelectedIndex work
        // within that column.
        GetMenuEntries().Clear();
        foreach (MenuItem entry in (int)this.selectedKind == 0 ? this.firstItems : this.selectedKind == (ButtonCode)1 ? this.secondItems : this.thirdItems)
        {
            GetMenuEntries().Add(entry);
        }
        SetSelectedIndex(Math.Max(0, this.savedSelection[(int)this.selectedKind]));
    }

    /// <summary>
    /// With -1, clears every tile's cleared flag and redraws it unselected, so the next face draw
    /// checks GetRemaining again. Otherwise redraws count tiles from cursorIndex with wrapping,
    /// steps that are multiples of the entry count (including the first) drawn as selected: 6
    /// entries, cursor 5, count 3 redraws 5, 0, 1 and leaves the cursor at 2.
    /// </summary>
    public void ScrollBy(int count)
    {
        if (count == -1)
        {
            foreach (LevelItem[] group in this.itemGroups)
            {
                foreach (LevelItem item in group)
                {
                    item.ResetCleared();
                    item.DrawAt(this, false);
                }
            }
            return;
        }

        for (int step = 0; step < count; step++)
        {
            (GetMenuEntries()[(this.cursorIndex + step) % GetMenuEntries().Count] as LevelItem).DrawAt(this, step % GetMenuEntries().Count == 0);
        }

        this.cursorIndex = (this.cursorIndex + count) % GetMenuEntries().Count;
    }

    /// <summary>
    /// Saving needs column 0, an active gamer who is the controlling player's signed-in gamer, a
    /// positive level score and a positive stored score for that gamer at the selected index.
    /// </summary>
    private bool CanSave()
    {
        if ((int)this.selectedKind == 0 && SaveSlotScreen.GetActiveGamer() != null && (GetMenuEntries()[GetSelectedIndex()] as LevelItem).Level.GetScore() > 0)
        {
            if (SaveSlotScreen.GetActiveGamer() == Gamer.SignedInGamers[GetControllingPlayer().Value])
            {
                return SaveSlotScreen.GetGamerScore(GetSelectedIndex(), SaveSlotScreen.GetActiveGamer()) > 0;
            }
        }

        return false;
    }

    public override void HandleInput(InputState input)
    {
        // Kept so the move made by the base menu can be checked after it runs.
        int previousIndex = GetSelectedIndex();

        base.HandleInput(input);

        PlayerIndex player = GetControllingPlayer().GetValueOrDefault(PlayerIndex.One);
        if (previousIndex != GetSelectedIndex() || this.transitionTime > TimeSpan.Zero)
        {
            // Only single-step moves are kept; a larger jump, such as wrapping from the last tile
            // to the first, is undone. Any move, or a running transition, ends input handling for
            // this call.
            if (previousIndex != GetSelectedIndex() - 1 && previousIndex != GetSelectedIndex() + 1)
            {
                SetSelectedIndex(previousIndex);
            }
            return;
        }

        // Shoulders jump four tiles, clamped to the ends of the column.
        if (input.IsButtonPressed(Buttons.RightShoulder, player, out player))
        {
            SetSelectedIndex(Math.Min(GetMenuEntries().Count - 1, GetSelectedIndex() + 4));
            return;
        }
        if (input.IsButtonPressed(Buttons.LeftShoulder, player, out player))
        {
            SetSelectedIndex(Math.Max(0, GetSelectedIndex() - 4));
            return;
        }

        if (input.IsButtonPressed(Buttons.LeftThumbstickLeft, player, out player) || input.IsButtonPressed(Buttons.DPadLeft, player, out player) ||
            input.IsKeyPressed(Keys.Left, player, out player))
        {
            if ((int)this.selectedKind > 0)
            {
                this.selectedKind = (ButtonCode)((int)this.selectedKind - 1);
                if ((int)this.selectedKind > (ScoreEntry.ThirdSlots.Length > 0 ? 2 : 1))
                {
                    this.selectedKind = (ButtonCode)0;
                }
            }
        }
        if (input.IsButtonPressed(Buttons.LeftThumbstickRight, player, out player) || input.IsButtonPressed(Buttons.DPadRight, player, out player) ||
            input.IsKeyPressed(Keys.Right, player, out player))
        {
            // The last column index is 2 when third slots exist, otherwise 1.
            if ((int)this.selectedKind < (ScoreEntry.ThirdSlots.Length > 0 ? 2 : 1))
            {
                this.selectedKind = (ButtonCode)((int)this.selectedKind + 1);
                if ((int)this.selectedKind < 0)
                {
                    this.selectedKind = (ButtonCode)(ScoreEntry.ThirdSlots.Length > 0 ? 2 : 1);
                }
            }
        }

        // A changed column plays the coin sound and swaps the menu to it at once.
        if (this.selectedKind != this.shownKind)
        {
            GameHost.GetCoinSound().Play();
            ShowSelectedKind();
        }

        if (input.IsButtonPressed(Buttons.X, player, out player) || input.IsKeyPressed(Keys.X, player, out player))
        {
            if (CanSave())
            {
                GameHost.GetCoinSound().Play();
                Bootstrapper.Rumble(player);

                GetScreenManager().AddScreen(new SaveSlotScreen(GetSelectedIndex()), player);
            }
        }

        // The right stick pans the camera; the offset is clamped to length 2, so LengthSquared is
        // compared against 4 and the vector scaled to 2.
        this.cameraOffset += new Vector3(input.GamePadStates[(int)GetControllingPlayer()].ThumbSticks.Right, 0f);
        if (this.cameraOffset.LengthSquared() > 4f)
        {
            this.cameraOffset = Vector3.Normalize(this.cameraOffset) * 2f;
        }
    }

    protected override void LayoutItems()
    {
        // GetTransitionPosition() squared times -50 moves items off screen as that value grows from 0; at 0 they
        // rest at their set height.
        float top = GetTransitionPosition() * GetTransitionPosition() * -50f;

        foreach (LevelItem[] group in this.itemGroups)
        {
            if (group.Length >= 1)
            {
                // When no transition runs, only the shown column is laid out; during one, every
                // non-empty column moves.
                if (this.transitionTime > TimeSpan.Zero || group[0] == GetMenuEntries()[0])
                {
                    // Column distance from the chosen one, wrapped so three columns form a ring:
                    // chosen 0 with group 2 gives -2, turned into 1.
                    float offset = (int)this.selectedKind - (int)group[0].Level.Kind;
                    if (offset == 2f)
                    {
                        offset -= 3;
                    }
                    if (offset == -2f)
                    {
                        offset += 3;
                    }

                    // With no third column, a column not in the menu gets distance 1 if it is
                    // column 0 and -1 otherwise.
                    if (ScoreEntry.ThirdSlots.Length < 1 && group[0] != GetMenuEntries()[0])
                    {
                        offset = (int)group[0].Level.Kind == 0 ? 1 : -1;
                    }
                    // Negative distances scale by 15 and positive by 20, so x targets are 8.5 for
                    // the shown column, -6.5 for distance -1 and 28.5 for distance 1.
                    offset *= offset < 0 ? 15 : 20;

                    float x = offset + 8.5f;
                    // The shown column starts high enough that its selected tile lands at top;
                    // other columns start at -8. Each row lies 2.4 lower than the one before.
                    float y = top + (group[0] == GetMenuEntries()[0] ? GetSelectedIndex() * itemSize.Y * 1.2f : -8f);
                    for (int index = 0; index < group.Length; index++)
                    {
                        LevelItem item = group[index];
                        // Eases rather than jumps: each call closes 3.5% of the X gap and one
                        // fifteenth of the Y gap, so positions settle over many frames.
                        item.SetPosition(new Vector2(item.GetPosition().X + (x - item.GetPosition().X) * 0.035f, item.GetPosition().Y + (y - item.GetPosition().Y) * (1f / 15f)));
                        // Tiles with a higher selection fade move up to 0.5 further along negative
                        // depth as the pulse rises.
                        item.SetDepth(-(1.3f + item.GetSelectionFade() * 0.5f * GetPulse()));
                        y -= itemSize.Y * 1.2f;
                    }
                }
            }
        }
    }

    private Matrix projection;

    public override void Update(
        GameTime gameTime,
        bool otherScreenHasFocus,
        bool coveredByOtherScreen)
    {
        // Cached for Draw2 and the draw helpers.
        this.projection = Camera.Current.Projection;

        // Runs once per entry into TransitionOn: a 0.45 s transition, a camera reset and, for a
        // signed-in controlling gamer who can play online and differs from the active save gamer,
        // a hand-off to SaveSlotScreen.
        if (this.lastLoadState != GetScreenState() && GetScreenState() == ScreenState.TransitionOn)
        {
            this.transitionTime = TimeSpan.FromSeconds(transitionDuration.TotalSeconds);

            this.cameraPosition = new Vector3(-0.1f, 0.5f, -20.5f);
            SignedInGamer gamer = Gamer.SignedInGamers[GetControllingPlayer().Value];
            if (gamer != null && GameHost.CanPlayOnline(gamer) && SaveSlotScreen.GetActiveGamer() != gamer)
            {
                SaveSlotScreen.HandleGamerSignedIn(gamer);
            }
        }

        this.lastLoadState = GetScreenState();

        if (!otherScreenHasFocus && !IsExiting())
        {
            // The flag ends true only if every column-0 item is cleared and scored; the loop stops
            // at the first that is not.
            SetFirstColumnComplete(true);
            foreach (LevelItem item in this.firstItems)
            {
                SetFirstColumnComplete(this.IsFirstColumnComplete() & (item.IsCleared() && item.Level.GetScore() > 0));
                if (!this.IsFirstColumnComplete())
                {
                    break;
                }
            }

            // The stage behind the menu previews the selected level after resetting it, or
            // ScoreEntry.GetSecond() for an uncleared tile.
            LevelItem selected = GetMenuEntries()[GetSelectedIndex()] as LevelItem;
            if (selected.IsCleared())
            {
                ScoreEntry entry = selected.Level;
                entry.Stage.Reset();
                GameHost.GetStage().ChangeLevel(entry);
            }
            else
            {
                GameHost.GetStage().ChangeLevel(ScoreEntry.GetSecond());
            }

            // The camera pulls back 0.25 per row as the selection moves down the column.
            this.cameraPosition.Z = -(15 + 0.25f * GetSelectedIndex());
            Camera.Current.LookAt(this.cameraPosition + this.cameraOffset, new Vector3(5.5f, 0f, 0f));

            string title = (int)this.selectedKind == 0
                                    ? "Defensive Buildings"
                                    : this.selectedKind == (ButtonCode)1 ? "Offensive Buildings" : "Undead Buildings";
            // Text and banner change only once transitionTime is under one transition duration,
            // which is when the title fade below is at or just past its low point.
            if (this.titleBillboard.GetText() != title && this.transitionTime < transitionDuration)
            {
                this.titleBillboard.SetText(title);
                this.titleBillboard.Redraw(false);

                if (ScoreEntry.ThirdSlots.Length > 0)
                {
                    this.bannerBillboard.BackgroundTexture = this.bannerTextures[(int)this.selectedKind];
                    this.bannerBillboard.SetText((int)this.selectedKind == 0 ? "Deakie in Amazing!" : this.selectedKind == (ButtonCode)1 ? "Deakie in Phenominal!" : "Deakie in Amazing!");
                }
                else
                {
                    // Without a third column, kind times 2 maps column 0 to texture 0 and column 1
                    // to texture 2.
                    this.bannerBillboard.BackgroundTexture = this.bannerTextures[(int)this.selectedKind * 2];
                    this.bannerBillboard.SetText((int)this.selectedKind == 0 ? "Deakie in Amazing!" : "Deakie in Red!");
                }
                this.bannerBillboard.Redraw(false);
            }
        }

        this.titleBillboard.SetPosition(new Vector3(this.titleBillboard.GetPosition().X, GetTransitionPosition() * GetTransitionPosition() * 20f + 1.5f + 0.05f * GetSelectedIndex(), this.titleBillboard.GetPosition().Z));
        // Alpha is sqrt(min(1, |t - 0.45| / 0.45)) for transition time t: a switch starts at 0.9
        // giving 1, drops to 0 at 0.45 and returns to 1 at 0; screen entry starts at 0.45, so it
        // fades in from 0.
        this.titleBillboard.SetAlpha((float)Math.Sqrt(Math.Min(1d, Math.Abs((this.transitionTime - transitionDuration).TotalSeconds) / transitionDuration.TotalSeconds)));
        this.bannerBillboard.SetAlpha(this.titleBillboard.GetAlpha());

        if (this.transitionTime > TimeSpan.Zero)
        {
            // Fixed step per update, not the frame's elapsed time.
            this.transitionTime -= TimeSpan.FromSeconds(1f / 60f);
        }

        {
            // The hint slides in from the side and from far back as the transition position falls,
            // resting at (3.3, 0, -1) when it reaches 0.
            var hintPosition = new Vector3(3.3f - GetTransitionPosition() * 2.2f, 0.0f, -(1.0f + GetTransitionPosition() * GetTransitionPosition() * 60.0f));
            this.hintBillboard.SetPosition(hintPosition);
        }

        // Fades in by a thirtieth of the remaining gap while saving is possible and out by a
        // fifteenth of its value otherwise; from 0 the first step in gives about 0.033. The snaps
        // below end the otherwise endless approach.
        if (this.hintBillboard.GetAlpha() < 1f && CanSave())
        {
            this.hintBillboard.SetAlpha(Math.Min(1f, this.hintBillboard.GetAlpha() + (1f - this.hintBillboard.GetAlpha()) / 30));
        }
        else if (this.hintBillboard.GetAlpha() > 0f && !CanSave())
        {
            this.hintBillboard.SetAlpha(Math.Max(0f, this.hintBillboard.GetAlpha() - this.hintBillboard.GetAlpha() / 15));
        }

        if (this.hintBillboard.GetAlpha() < 0.005f)
        {
            this.hintBillboard.SetAlpha(0f);
        }

        if (this.hintBillboard.GetAlpha() > 0.995f)
        {
            this.hintBillboard.SetAlpha(1f);
        }

        TimeSpan totalTime = gameTime.TotalGameTime;

        // Triangle wave over two seconds: rising as milliseconds/1000 in even seconds and falling
        // as 1 minus that in odd ones, so 2.25 s gives 0.25 and 3.25 s gives 0.75.
        float wave = ((totalTime.Seconds % 2 == 0 ? totalTime.Milliseconds : 1000 - totalTime.Milliseconds) / 1000f);

        this.bannerBillboard.SetSize(2f + 0.1f * wave, 0.5f + 0.025f * wave);
        // The banner mirrors the title's height below the centre and breathes in size and depth
        // with the wave.
        this.bannerBillboard.SetPosition(new Vector3(this.bannerBillboard.GetPosition().X, -this.titleBillboard.GetPosition().Y, -(6f + wave * 0.3f)));

        // Layout runs after the base update so it uses the pulse and screen state just refreshed
        // for this frame.
        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        this.LayoutItems();
    }

    public override void Draw2(GameTime gameTime)
    {
        // Depth testing is off for the whole draw, so later draws appear over earlier ones and the
        // order below decides what is on top.
        this.selectionMarker.GetTexture().GraphicsDevice.DepthStencilState = DepthStencilState.None;

        Matrix view;
        Camera.Current.GetView(GameHost.IsFirstEye(), out view);

        this.DrawItems(gameTime, ref view);

        if (this.transitionTime > TimeSpan.Zero)
        {
            for (int groupIndex = 0; groupIndex < this.itemGroups.Length; ++groupIndex)
            {
                // During a transition, columns that are neither selected nor idle are drawn
                // unselected.
                if (this.itemGroups[groupIndex].Length > 0 && this.itemGroups[groupIndex][0].Level.Kind != this.selectedKind && this.itemGroups[groupIndex][0].Level.Kind != this.idleKind)
                {
                    foreach (LevelItem item in this.itemGroups[groupIndex])
                    {
                        item.Draw(this, false, gameTime);
                    }
                }
            }
        }

        // Menu tiles are drawn only within four rows of the selection, the selected one last so it
        // lies on top.
        for (int index = Math.Max(0, GetSelectedIndex() - 4); index < Math.Min(GetMenuEntries().Count, GetSelectedIndex() + 5); index++)
        {
            if (index != GetSelectedIndex())
            {
                GetMenuEntries()[index].Draw(this, index == GetSelectedIndex(), gameTime);
            }
        }
        if (GetMenuEntries().Count > 0)
        {
            GetMenuEntries()[GetSelectedIndex()].Draw(this, true, gameTime);
        }

        // Billboards come last and so overlay tiles and models.
        this.titleBillboard.Draw(ref view, ref this.projection);
        this.bannerBillboard.Draw(ref view, ref this.projection);
        this.hintBillboard.Draw(ref view, ref this.projection);
    }

    private Vector3 cameraPosition = Vector3.Forward * 20f;

    private void DrawItems(GameTime gameTime, ref Matrix view)
    {
        for (int groupIndex = 0; groupIndex < this.itemGroups.Length; ++groupIndex)
        {
            if (this.itemGroups[groupIndex].Length > 0)
            {
                // Draws the active column, plus during a transition every column except the
                // idle one.
                if (this.itemGroups[groupIndex][0] == GetMenuEntries()[0] || this.transitionTime > TimeSpan.Zero && this.itemGroups[groupIndex][0].Level.Kind != this.idleKind)
                {
                    for (int itemIndex = 0; itemIndex < this.itemGroups[groupIndex].Length; itemIndex++)
                    {
                        DrawItem(groupIndex, itemIndex, gameTime, ref view);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the shared marker 0.75 back along the tile's offset direction, with full alpha only
    /// for the selected tile. Cleared tiles near the selection get team icons and medals; uncleared
    /// tiles show the player model at 1.4 scale in the marker's place.
    /// </summary>
    private void DrawItem(int groupIndex, int itemIndex, GameTime gameTime, ref Matrix view)
    {
        LevelItem item = this.itemGroups[groupIndex][itemIndex];

        this.selectionMarker.SetAlpha(GetMenuEntries()[GetSelectedIndex()] == item ? 1f : 0.285f);

        this.selectionMarker.SetPosition(new Vector3(item.GetPosition(), item.GetDepth()) - item.GetOffsetDirection() * 0.75f);

        this.selectionMarker.Draw(ref view, ref this.projection);
        GameHost.ApplyModelStyle(GameHost.GetPlayerModel(), false, this.selectionMarker.GetAlpha(), null, Vector3.Zero);

        if (item.IsCleared())
        {
            // The window is rows selected-4 through selected+5.
            if (itemIndex > GetSelectedIndex() - 5 && itemIndex < GetSelectedIndex() + 6)
            {
                DrawIcons(item, gameTime, ref view);
                DrawMedals(item, gameTime, ref view);
            }
        }
        else
        {
            var world = Matrix.CreateScale(1.4f) * itemRotation * Matrix.CreateTranslation(selectionMarker.GetPosition());
            GameHost.GetPlayerModel().Draw(world, view, projection);
        }
    }

    /// <summary>
    /// One enemy model per BallTeams entry, textured by team, stacked down the tile's right edge
    /// from y 0.7 in steps of 1.7 / count, so two teams sit at 0.7 and -0.15.
    /// </summary>
    private void DrawIcons(LevelItem item, GameTime gameTime, ref Matrix view)
    {
        int count = item.Level.Stage.BallTeams.Length;

        Matrix world;
        Matrix translation = Matrix.CreateTranslation(selectionMarker.GetPosition());

        // On the selected tile the icon whose index equals whole seconds modulo 15 gets a bob;
        // medals use seconds 10 to 13 of the same clock.
        int highlighted = GetMenuEntries()[GetSelectedIndex()] == item ? (int)gameTime.TotalGameTime.TotalSeconds % 15 : -1;

        Vector3 shift;

        float y = itemSize.Y / 2f - 0.3f;
        float z = 0f;

        for (int index = 0; index < count; index++)
        {
            if (index != highlighted)
            {
                shift = Vector3.Zero;
            }
            else
            {
                // The bob peaks at 0.22 times the selection fade at 500 ms into each second and
                // returns to 0 at the second's edges.
                shift = iconShift * (0.22f * item.GetSelectionFade() * (1f - Math.Abs(gameTime.TotalGameTime.Milliseconds - 500) / 500f));
            }

            world = iconScale * Matrix.CreateTranslation(shift + new Vector3(itemSize.X / 2f - 0.08f, y, z)) * itemRotation * translation;

            GameHost.ApplyModelStyle(
                GameHost.GetEnemyModel(),
                false,
                selectionMarker.GetAlpha(),
                GameHost.GetStage().TeamTextures[item.Level.Stage.BallTeams[index]],
                Vector3.Zero);
            GameHost.GetEnemyModel().Draw(world, view, projection);

            y -= (itemSize.Y - 0.3f) / count;
        }
    }

    /// <summary>
    /// Nothing for a non-positive score; otherwise up to four player models in a row from
    /// medalStart, 0.69 apart.
    /// </summary>
    private void DrawMedals(LevelItem item, GameTime gameTime, ref Matrix view)
    {
        if (item.Level.GetScore() <= 0)
        {
            return;
        }

        Vector3 position = medalStart;

        int highlighted = GetMenuEntries()[GetSelectedIndex()] == item ? (int)gameTime.TotalGameTime.TotalSeconds % 15 : -1;

        Matrix world;
        Matrix translation = Matrix.CreateTranslation(selectionMarker.GetPosition());
        // Medal 0 shows for any positive score; medal n needs the score to reach threshold
        // ScoreThresholds[n-1], and the first unmet threshold ends the loop.
        for (int medal = 0; medal < 4; medal++)
        {
            if (medal > 0 && item.Level.GetScore() < item.Level.Stage.ScoreThresholds[medal - 1])
            {
                return;
            }

            world = medalScale;
            // During seconds 10 to 13 of each 15 on the selected tile, medal (highlighted - 10)
            // spins a half turn per second.
            if (medal == highlighted - 10)
            {
                world *= Matrix.CreateRotationY(MathHelper.Pi * gameTime.TotalGameTime.Milliseconds / 1000);
            }
            world = world * Matrix.CreateTranslation(position) * itemRotation * translation;
            GameHost.GetPlayerModel().Draw(world, view, projection);
            position.X += 0.69f;
        }
    }
}
