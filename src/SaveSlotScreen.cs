/*
 * Shows one slot's saved scores ten rows at a time and switches between all entries and friends'
 * entries. It also holds the static save data, session manager and active gamer that the rest of
 * the game reads. Initialize must run first, because the constructor reads GetCurrentSave,
 * GetSession and GetActiveGamer. Initialize loads the save from isolated storage or creates a
 * fresh one, hooks the sign-in events and registers the session manager. UpdateList fills a page
 * into menu rows, and HandleInput calls it for page moves, view switches and jumps to the gamer.
 * Update exits the screen when the gamer changes and eases the page label and prompt toward the
 * side of the current view.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Shows the saved scores for one slot, ten at a time.
/// </summary>
internal sealed partial class SaveSlotScreen : TransitionScreen
{
    /// <summary>
    /// Creates the screen for the specified slot.
    /// </summary>
    /// <param name="level">The slot to show the scores of.</param>
    public SaveSlotScreen(int level)
    {
        // Static, so each new screen replaces the projection for all instances.
        projection = Camera.Current.Projection;
        SlotIndex = level;
        // Both counts are fixed when the screen is built, so entries stored while it is open do
        // not change the page counts.
        entryCount = GetCurrentSave().GetEntryCount(level);
        friendEntryCount = GetCurrentSave().GetFriendEntryCount(level, GetActiveGamer());

        // SlotIndex must be a valid index into ScoreEntry.FirstSlots.
        string titleText = ScoreEntry.FirstSlots[SlotIndex].Stage.TableName;

        Vector2 titleSize = GameHost.fonts[1].MeasureString(titleText) + Vector2.UnitY;
        // The billboard's world size is its pixel size divided by 20, e.g. 200x40 text gives 10x2
        // units.
        title = new TextBillboard(GetSession().Game.GraphicsDevice, GameHost.fonts[1], titleSize, Vector3.UnitY * 9.2f, titleSize.X / 20.0f, titleSize.Y / 20.0f, -Vector3.UnitZ, false, true);
        title.SetText(titleText);
        title.Redraw(false);

        // The prompt is sized for the friends heading; its text is set later by UpdateList when
        // delta is 0.
        Vector2 instructionsSize = GameHost.fonts[0].MeasureString(GetHeading(true)) + Vector2.UnitY;
        prompt = new TextBillboard(GetSession().Game.GraphicsDevice, GameHost.fonts[0], instructionsSize, 300.0f * Vector3.UnitZ, instructionsSize.X / 16.0f, instructionsSize.Y / 16.0f, Vector3.UnitZ * -1.0f, false, true);

        // The button is sized from a fixed string; its real page text is set in Update.
        Vector2 buttonSize = GameHost.fonts[1].MeasureString(StringTable.Get(286210322)) + Vector2.UnitY;
        button = new TextBillboard(GetSession().Game.GraphicsDevice, GameHost.fonts[1], buttonSize, 300.0f * Vector3.UnitZ, buttonSize.X / 16.0f, buttonSize.Y / 16.0f, Vector3.UnitZ * -1.0f, false, true);

        // Only slot 4 gets the delete billboard; in other slots it stays null and Draw2 skips it.
        if (level == 4)
        {
            string deleteText = StringTable.Get(286210786) + ComputeSlotHash(GetActiveGamer().Gamertag, StringTable.Get(286210802));
            Vector2 deleteSize = GameHost.fonts[2].MeasureString(deleteText);
            delete = new TextBillboard(GetSession().Game.GraphicsDevice, GameHost.fonts[2], deleteSize, new Vector3(-10, 3.0f, -10.0f), deleteSize.X / 110.0f, deleteSize.Y / 110.0f, Vector3.Forward, false, true);
            delete.SetText(deleteText);
            delete.Redraw(false);
        }

        leftKeys = new Billboard(Vector3.Zero, 2.5f, 1.2f, -Vector3.UnitZ, false, true);
        rightKeys = new Billboard(Vector3.Zero, 2.5f, 1.2f, -Vector3.UnitZ, false, true);

        // Fills page 0 of the all-scores view and, because delta is 0, sets the prompt text.
        UpdateList(false, 0);
    }

    /// <summary>
    /// The name of the file the save data is kept in, in isolated storage.
    /// </summary>
    public static readonly string SaveFileName = StringTable.Get(286210813);

    /// <summary>
    /// The slot this screen is showing.
    /// </summary>
    public readonly int SlotIndex;

    private readonly int entryCount;
    private readonly int friendEntryCount;
    /// <summary>
    /// Zero-based; page and friendPage are kept separately so each view keeps its place when the
    /// user switches.
    /// </summary>
    private int page;
    private int friendPage;
    private bool showFriends;

    private TextBillboard title;
    private TextBillboard prompt;
    private TextBillboard button;
    private TextBillboard delete;

    private static Matrix projection;

    private Billboard leftKeys;
    private Billboard rightKeys;

    private static readonly HashCalculator hasher = new HashCalculator();

    /// <summary>
    /// Loaded lazily in Update and kept for every later instance.
    /// </summary>
    private static Texture2D leftKeysTexture = null;
    private static Texture2D rightKeysTexture = null;

    private static SaveData currentSave;
    private static SessionManager session;

    /// <summary>
    /// The gamer currently signed into the game. (null for not signed in)
    /// </summary>
    private static SignedInGamer signedIn;

    public static SaveData GetCurrentSave() { return currentSave; }

    private static void SetCurrentSave(SaveData value) { currentSave = value; }

    public static SessionManager GetSession() { return session; }

    private static void SetSession(SessionManager value) { session = value; }

    public static SignedInGamer GetActiveGamer() { return signedIn; }

    private static void SetActiveGamer(SignedInGamer value) { signedIn = value; }

    /// <summary>
    /// After the first call currentSave is always set, by either branch, so later calls return at
    /// once and the handlers and session manager are not added twice.
    /// </summary>
    public static void Initialize(GameHost game)
    {
        if (GetCurrentSave() != null)
        {
            return;
        }

        bool loaded = false;

        try
        {
            SaveData tempSave = null;
            using (IsolatedStorageFile isoFile = GameHost.OpenStorage(false))
            {
                // FileMode.Open throws if the file is missing; the empty catch then leaves loaded
                // false and a fresh save is made.
                using (IsolatedStorageFileStream stream = isoFile.OpenFile(SaveFileName, FileMode.Open))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        tempSave = new SaveData(reader);
                    }
                }
            }

            // A save whose slot count differs from FirstSlots is dropped, as if no file had been
            // read.
            if (tempSave != null && tempSave.GetSlotCount() == ScoreEntry.FirstSlots.Length)
            {
                loaded = true;
                SetCurrentSave(tempSave);
            }
        }
        catch
        {

        }

        if (!loaded)
        {
            SetCurrentSave(new SaveData(ScoreEntry.FirstSlots.Length, 50000));
        }

        SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnSignedOut);
        SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(OnSignedIn);

        // Added as a game component so the framework updates it alongside the game.
        SessionManager sessionManager = new SessionManager(game.playerCount, game);
        SetSession(sessionManager);

        game.Components.Add(sessionManager);
    }

    public static void SaveToStorage()
    {
        using (IsolatedStorageFile isoFile = GameHost.OpenStorage(true))
        {
            // FileMode.Create replaces any existing file; exceptions here reach the caller.
            using (IsolatedStorageFileStream stream = isoFile.OpenFile(SaveFileName, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    GetCurrentSave().Save(writer);
                }
            }
        }
    }

    internal static int GetGamerScore(int level, SignedInGamer gamer)
    {
        // With a one-element buffer, only the first entry of the page FillPageByName fills is
        // checked.
        PresenceInfo[] best = new PresenceInfo[1];
        GetCurrentSave().FillPageByName(level, best, gamer.Gamertag);
        // Returns -1 when the gamer has no entry of their own for the level, otherwise that
        // entry's score.
        if (best[0] == null || best[0].GetGamertag() != gamer.Gamertag) return -1;
        return best[0].GetScore();
    }

    internal static void HandleGamerSignedIn(SignedInGamer gamer)
    {
        GamerClosure closure = new GamerClosure();
        closure.Gamer = gamer;

        // A different gamer signing in while one is active only raises a confirmation dialog;
        // nothing is stored and the active gamer stays.
        if (GetActiveGamer() != null && GetActiveGamer() != closure.Gamer)
        {
            GetSession().Show(new ConfirmDialog(closure.OnSignInConflict), false);
            return;
        }

        ScoreEntry[] entries = ScoreEntry.FirstSlots;
        // Every FirstSlots entry labelled with this gamertag is copied into the save under that
        // gamertag before the gamer becomes active.
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].GetLabel() != null && entries[i].GetLabel() == closure.Gamer.Gamertag)
            {
                GetCurrentSave().StoreEntry(i, new PresenceInfo(closure.Gamer.Gamertag, entries[i].GetScore()), GetSession());
            }
        }

        SessionManager sessionManager = GetSession();
        SignedInGamer newGamer = closure.Gamer;
        // The active gamer is set before the session gets the new gamer and save.
        SetActiveGamer(newGamer);
        sessionManager.SetGamer(newGamer, GetCurrentSave());
    }

    public static string ComputeSlotHash(string gamertag, string suffix)
    {
        // Inserts at index 2, then at index 5, then two characters before the end, so the gamertag
        // must be long enough or Insert throws ArgumentOutOfRangeException.
        gamertag = gamertag.Insert(2, StringTable.Get(286210760)).Insert(5, StringTable.Get(286210768));
        gamertag = gamertag.Insert(gamertag.Length - 2, StringTable.Get(286210779));
        string input = gamertag + StringTable.Get(286210723) + suffix;
        // The hasher is static; SetDataFromString replaces its data, so the hash depends on this
        // input only.
        hasher.SetDataFromString(input);
        // Takes 8 characters starting at index 1, so the hash string must be at least 9 characters
        // long.
        return hasher.GetHashString().Substring(1, 8);
    }

    private string GetPageText()
    {
        // Shown 1-based, e.g. page 0 of 3 pages reads as 1, the separator, then 3.
        return string.Concat(1 + (showFriends ? friendPage : page), StringTable.Get(286210730), showFriends ? GetFriendPageCount() : GetPageCount());
    }

    private int GetFriendPageCount()
    {
        // Rounds up: 23 friend entries give 2 + 1 = 3 pages, and 20 give exactly 2.
        return friendEntryCount / 10 + (friendEntryCount % 10 == 0 ? 0 : 1);
    }

    private int GetPageCount()
    {
        return entryCount / 10 + (entryCount % 10 == 0 ? 0 : 1);
    }

    private string GetHeading(bool friends)
    {
        if (!friends)
        {
            return StringTable.Get(286210738);
        }
        return StringTable.Get(286210689);
    }

    /// <summary>
    /// Returns the row to select: 0 after moving forward, the last filled row after moving back,
    /// the current selection when the page did not change, and delta unchanged otherwise.
    /// </summary>
    private int UpdateList(bool findGamer, int delta)
    {
        PresenceInfo[] entries = new PresenceInfo[10];

        if (findGamer)
        {
            if (showFriends)
            {
                // FillFriendPage fills the page that holds the gamer and returns that page's number,
                // which becomes the current page.
                friendPage = GetCurrentSave().FillFriendPage(SlotIndex, entries, GetActiveGamer());
            }
            else
            {
                page = GetCurrentSave().FillPageByName(SlotIndex, entries, GetActiveGamer().Gamertag);
            }
            for (int i = 0; i < entries.Length; i++)
            {
                if (entries[i] != null && entries[i].GetGamertag() == GetActiveGamer().Gamertag)
                {
                    SetSelectedIndex(i);
                    break;
                }
            }
        }
        else
        {
            // The old page is kept so that a move past the first or last page returns early
            // without rebuilding the rows.
            int previous = showFriends ? friendPage : page;
            if (showFriends)
            {
                // With zero entries the page count is 0, so the clamp gives -1 before CopyFriendPage is
                // called.
                friendPage = Math.Min(Math.Max(0, friendPage + delta), GetFriendPageCount() - 1);
                if (friendPage == previous && GetMenuEntries().Count > 0 && delta != 0)
                {
                    return GetSelectedIndex();
                }
                GetCurrentSave().CopyFriendPage(SlotIndex, friendPage, entries, GetActiveGamer());
            }
            else
            {
                page = Math.Min(Math.Max(0, page + delta), GetPageCount() - 1);
                if (page == previous && GetMenuEntries().Count > 0 && delta != 0)
                {
                    return GetSelectedIndex();
                }
                GetCurrentSave().CopyPage(SlotIndex, page, entries);
            }

            // Reuses delta as the return value for the row to select.
            if (delta > 0)
            {
                delta = 0;
            }
            else if (delta < 0)
            {
                // Starts at the bottom and walks up to the last filled row, e.g. a page of 7
                // entries stops at 6.
                delta = 9;
                // An empty page stops at index 0.
                while (delta > 0 && entries[delta] == null)
                {
                    delta--;
                }
            }
            else
            {
                // The heading is refreshed only on a rebuild without paging, which is how a view
                // switch updates it.
                prompt.SetText(GetHeading(showFriends));
                prompt.Redraw(false);
            }
        }

        // Rows are added until the first null, so a short page shows only its filled rows.
        GetMenuEntries().Clear();
        StringBuilder builder = new StringBuilder();
        int index = 0;
        // Each row reads as the score, a separator, then the gamertag; details parsing depends on
        // this layout.
        while (index < 10 && entries[index] != null)
        {
            builder.Append(entries[index].GetScore()).Append(StringTable.Get(286210703)).Append(entries[index].GetGamertag());
            GetMenuEntries().Add(new MenuItem(builder.ToString()));
            (GetMenuEntries()[index] as MenuItem).Font = GameHost.fonts[1];
            index++;
            builder.Length = 0;
        }
        return delta;
    }

    public override void HandleInput(InputState input)
    {
        // Input is ignored while the screen is still moving in or out.
        if (GetTransitionPosition() > 0f)
        {
            return;
        }

        PlayerIndex player = GetControllingPlayer().Value;
        string gamerTag;

        // show the details of the selected entry
        if (input.IsButtonPressed(Buttons.X, player, out player) || input.IsKeyPressed(Keys.X, player, out player))
        {
            //use a try catch here because it can get in a weird state and
            //at least this is safe in case it can't find the text
            try
            {
                // Takes the text from two characters past the found separator; if the separator is
                // absent, IndexOf gives -1 and the text starts at index 1, and a bad selected
                // index throws and is caught.
                gamerTag = GetMenuEntries()[GetSelectedIndex()].GetText().Substring(GetMenuEntries()[GetSelectedIndex()].GetText().IndexOf(StringTable.Get(286210713)) + 2);
            }
            catch
            {
                gamerTag = null;
            }
            // The details screen opens even when gamerTag is null.
            GetScreenManager().AddScreen(new MenuScreen(GetScreenManager(), player, SlotIndex, gamerTag), player);
            return;
        }

        // switch between all scores and friends
        if ((input.IsButtonPressed(Buttons.LeftThumbstickLeft, player, out player)
            || input.IsButtonPressed(Buttons.DPadLeft, player, out player)
            || input.IsKeyPressed(Keys.Left, player, out player)) && showFriends
            || (input.IsButtonPressed(Buttons.LeftThumbstickRight, player, out player)
            || input.IsButtonPressed(Buttons.DPadRight, player, out player)
            || input.IsKeyPressed(Keys.Right, player, out player)) && !showFriends)
        {
            showFriends = !showFriends;
            UpdateList(false, 0);
            // Pulls the selection back onto the last row of a shorter list; an empty list gives
            // -1.
            if (GetSelectedIndex() >= GetMenuEntries().Count)
            {
                SetSelectedIndex(GetMenuEntries().Count - 1);
            }
            return;
        }

        // next page
        if (input.IsButtonPressed(Buttons.RightShoulder, player, out player)
            || input.IsButtonPressed(Buttons.RightTrigger, player, out player))
        {
            // Next page selects the top row, and previous page selects the last filled row.
            SetSelectedIndex(UpdateList(false, 1));
            return;
        }

        // previous page
        if (input.IsButtonPressed(Buttons.LeftShoulder, player, out player)
            || input.IsButtonPressed(Buttons.LeftTrigger, player, out player))
        {
            SetSelectedIndex(UpdateList(false, -1));
            return;
        }

        // jump to the signed in gamer
        if (input.IsButtonPressed(Buttons.Y, player, out player) || input.IsKeyPressed(Keys.Y, player, out player))
        {
            UpdateList(true, 0);
            return;
        }

        if (input.IsConfirmPressed(player, out player))
        {
            OnItemConfirm(GetSelectedIndex(), player);
            return;
        }

        if (input.IsCancelPressed(player, out player))
        {
            OnConfirm(player);
            return;
        }

        int newCursorPosition = GetSelectedIndex();
        if (input.IsUpPressed(GetControllingPlayer()))
        {
            newCursorPosition--;
        }
        else if (input.IsDownPressed(GetControllingPlayer()))
        {
            newCursorPosition++;
        }

        // Moving past the last or first row pages instead; Math.Sign gives +1 for 10 and -1 for
        // -1, e.g. down from row 9 of a full page opens the next page at row 0.
        if (newCursorPosition >= GetMenuEntries().Count || newCursorPosition < 0)
        {
            SetSelectedIndex(UpdateList(false, Math.Sign(newCursorPosition)));
            return;
        }
        SetSelectedIndex(newCursorPosition);
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!IsExiting() && IsActive())
        {
            Camera.Current.LookAt(Vector3.UnitZ * -42f, Vector3.UnitZ * -10f);
        }

        // Leaves the screen when the controlling pad's gamer is no longer the active one, or when
        // no gamer is active.
        if (Gamer.SignedInGamers[GetControllingPlayer().Value] != GetActiveGamer() || GetActiveGamer() == null)
        {
            ExitScreen();
        }

        // While the session saves or loads, the flash is extended and loading the key textures
        // waits.
        if (GetSession().GetState() == SessionManager.SessionState.Saving || GetSession().GetState() == SessionManager.SessionState.Loading)
        {
            GameHost.ExtendFlash(1);
        }
        else if (leftKeys.GetTexture() == null || rightKeys.GetTexture() == null)
        {
            if (leftKeysTexture == null)
            {
                leftKeysTexture = GetScreenManager().Game.Content.Load<Texture2D>(StringTable.Get(286210656));
            }
            if (rightKeysTexture == null)
            {
                rightKeysTexture = GetScreenManager().Game.Content.Load<Texture2D>(StringTable.Get(286210673));
            }
            leftKeys.SetTexture(leftKeysTexture);
            rightKeys.SetTexture(rightKeysTexture);
        }

        // The key hints sit at z -20 plus 300 times the transition position squared, e.g. 0.5
        // pushes them 75 units back.
        leftKeys.SetPosition(new Vector3(-6.8f, -2.5f, -20.0f + GetTransitionPosition() * GetTransitionPosition() * 300.0f));
        rightKeys.SetPosition(new Vector3(6.8f, -2.5f, -20.0f + GetTransitionPosition() * GetTransitionPosition() * 300.0f));

        if (button.GetText() != GetPageText())
        {
            button.SetText(GetPageText());
            button.Redraw(false);
        }

        Vector3 step;
        Vector3 posTarg = (showFriends ? new Vector3(-12f, 3f, 2f) : new Vector3(12f, 3f, 6f)) + Vector3.UnitZ * 300.0f * GetTransitionPosition();
        // Each update moves the billboard a tenth of the remaining distance, easing it toward the
        // side that matches the view.
        step = (posTarg - button.GetPosition()) / 10.0f;
        button.SetPosition(button.GetPosition() + step);

        posTarg = (showFriends ? new Vector3(-12f, 5f, 2f) : new Vector3(12f, 5f, 6f)) + Vector3.UnitZ * 300.0f * GetTransitionPosition();
        step = (posTarg - prompt.GetPosition()) / 10.0f;
        prompt.SetPosition(prompt.GetPosition() + step);

        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw2(GameTime gameTime)
    {
        Matrix transform = Camera.Current.GetView(GameHost.IsFirstEye());
        prompt.Draw(ref transform, ref projection);
        leftKeys.Draw(ref transform, ref projection);
        rightKeys.Draw(ref transform, ref projection);
        button.Draw(ref transform, ref projection);
        title.Draw(ref transform, ref projection);
        if (delete != null)
        {
            delete.Draw(ref transform, ref projection);
        }

        base.Draw2(gameTime);
    }

    protected override void LayoutItems()
    {
        // Rows start at y 6, and x is nonzero only while the screen is moving in or out.
        Vector3 position = new Vector3(GetTransitionPosition() * GetTransitionPosition() * 15f, 6f, -1.3f);
        Vector3 offset;
        foreach (MenuItem item in GetMenuEntries())
        {
            // The offset grows with the row's selection fade, plus a pulse term 2.5 times as
            // strong.
            offset = item.GetOffsetDirection() * item.GetSelectionFade() + item.GetOffsetDirection() * item.GetSelectionFade() * GetPulse() * 2.5f;
            item.SetPosition(new Vector2(position.X + offset.X, position.Y + offset.Y));
            item.SetDepth(position.Z + offset.Z);
            // Each row sits 1.2 row-heights below the last, and x flips sign so rows alternate
            // sides during transitions.
            position.Y = position.Y - item.GetSize().Y * 1.2f;
            position.X = -position.X;
        }
    }

    private static void OnSignedOut(object sender, SignedOutEventArgs e)
    {
        // Only the active gamer signing out clears it; open screens then exit in Update.
        if (e.Gamer == GetActiveGamer())
        {
            SetActiveGamer(null);
        }
    }

    private static void OnSignedIn(object sender, SignedInEventArgs e)
    {
    }

    private sealed partial class GamerClosure
    {
        /// <summary>
        /// Kept so OnSignInConflict can reach the gamer whose sign-in caused the dialog.
        /// </summary>
        public SignedInGamer Gamer;
    }
}
