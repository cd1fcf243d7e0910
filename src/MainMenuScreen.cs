/*
 * Builds a single shared options menu with mode, duration, music, restore-defaults and a blank
 * confirm entry, seeded from a small options file in isolated storage. The constructor reads the
 * saved lines and hands each one to its entry. From then on the entries' current indexes are the
 * live settings, read back through GetDifficulty, GetSpeed and GetVolume as indexes into parallel
 * arrays. Each frame, Update ties the duration entry's focus to the mode, and LayoutItems places
 * the entries along a slanted 3D line. Confirming the blank last entry exits the screen and writes
 * the three choices back in the order they were read.
 */
#region Using Statements
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

internal sealed partial class MainMenuScreen : TransitionScreen
{
    #region Fields

    /// <summary>
    /// Index order matters: GetDifficulty casts the mode entry's current index straight to
    /// Difficulty, and WriteLines maps that value back through this array to get the text it saves.
    /// </summary>
    private static readonly string[] puzzleModes = { "Flashbulb", "Red-Blue 3D", "Purple-Green 3D", StringTable.Get(286208273), StringTable.Get(286208286), StringTable.Get(286208751), StringTable.Get(286208706), StringTable.Get(286208726), StringTable.Get(286208682) };
    /// <summary>
    /// Paired by index with endingCriteriaFloat. The saved text is one of these labels, and
    /// GetSpeed uses the same index into the float array, so both arrays must keep the same length
    /// and order.
    /// </summary>
    private static readonly string[] endingCriteria = { "3 Minutes", "5 Minutes", "7 Minutes", "9 Minutes", "12 Minutes", "15 Minutes", "20 Minutes", "30 Minutes" };
    private static readonly float[] endingCriteriaFloat = { 0.0225f, 0.045f, 0.07f, 0.0975f, 0.1375f, 0.1925f, 0.2575f, 0.335f };
    /// <summary>
    /// Paired by index with musicModesFloat, so the label "80%" at index 2 yields a volume of 0.8
    /// from GetVolume.
    /// </summary>
    private static readonly string[] musicModes = { "On", "90%", "80%", "70%" };
    private static readonly float[] musicModesFloat = { 1f, 0.9f, 0.8f, 0.7f };

    /// <summary>
    /// LayoutItems places each entry between these two points by its share of the list, then pushes
    /// it along itemDirection.
    /// </summary>
    private static readonly Vector3 topPosition = new Vector3(-3f, 2.7f, -14f);
    private static readonly Vector3 bottomPosition = new Vector3(-4f, -3.5f, -17f);
    private static readonly Vector3 itemDirection = Vector3.Normalize(new Vector3(-0.01f, 0f, -1f));
    private static readonly Vector3 cameraPosition = new Vector3(-6.3f, -1.5f, -34f);
    private static readonly Vector3 cameraTarget = new Vector3(-2f, 1f, -9f);

    private static readonly Color redColor = new Color(0.95f, 0f, 0f);
    private static readonly Color blueColor = new Color(0f, 0.78f, 0.925f);
    private static readonly Color purpleColor = new Color(0.55f, 0f, 0.725f);
    private static readonly Color greenColor = new Color(0f, 0.7f, 0f);

    /// <summary>
    /// Static initializers run in textual order, so this instance is created only after the option
    /// arrays above are set; moving it higher would hand the constructor null arrays.
    /// </summary>
    public static readonly MainMenuScreen Instance = new MainMenuScreen();

    /// <summary>
    /// Kept as a field so SetOptionalEntryVisible and OnItemConfirm can find it by reference, since
    /// its index is 3 only while it is shown.
    /// </summary>
    private readonly MenuItem restoreDefaults = new MenuItem("restore defaults");

    #endregion

    #region Initialization

    /// <summary>
    /// Constructor.
    /// </summary>
    private MainMenuScreen()
    {
        // Create our menu entries.
        string[] lines = ReadLines();
        // Entry order is fixed: indexes 0, 1 and 2 are cast and read by GetDifficulty, GetSpeed,
        // GetVolume and WriteLines, and lines[i] is the i-th line of the options file.
        GetMenuEntries().Add(new TextCycler("mode: {0}", puzzleModes, lines[0]));
        // The duration entry starts with focus only when the mode is not Difficulty.None; Update
        // keeps this in sync afterwards.
        GetMenuEntries().Add(new ToggleEntry(GetDifficulty() != Difficulty.None, lines[1]));
        // With no saved music line, the default is musicModes[2], "80%".
        GetMenuEntries().Add(new TextCycler("music: {0}", musicModes, lines[2] == null ? musicModes[2] : lines[2]));
        GetMenuEntries().Add(restoreDefaults);
        // This blank last entry acts as the confirm button, because OnItemConfirm treats the final
        // index as a request to leave the screen.
        GetMenuEntries().Add(new MenuItem(string.Empty));

        foreach (MenuItem menuEntry in GetMenuEntries())
        {
            // set every entries color
            menuEntry.SelectedColor = Color.Black * 0.8f;
        }

        // Only the music entry pushes its value out at once; the other settings are read on
        // demand.
        GetMenuEntries()[2].ValueChanged += OnMusicChanged;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Relies on the mode entry's index lining up with the Difficulty values.
    /// </summary>
    public Difficulty GetDifficulty() { TextCycler tme = GetMenuEntries()[0] as TextCycler; return (Difficulty)tme.GetCurrentIndex(); }

    /// <summary>
    /// For example, duration index 3 ("9 Minutes") returns 0.0975.
    /// </summary>
    public float GetSpeed() { return MainMenuScreen.endingCriteriaFloat[((TextCycler)GetMenuEntries()[1]).GetCurrentIndex()]; }

    /// <summary>
    /// For example, index 2 ("80%") returns 0.8.
    /// </summary>
    public float GetVolume() { return musicModesFloat[((TextCycler)GetMenuEntries()[2]).GetCurrentIndex()]; }

    public void SetOptionalEntryVisible(bool visible)
    {
        // The count is taken first so that a change in either direction can be detected at the
        // end.
        int count = GetMenuEntries().Count;

        // Removing the entry at index 3 moves the blank confirm entry up into index 3.
        if (GetMenuEntries()[3] == restoreDefaults && !visible)
        {
            GetMenuEntries().RemoveAt(3);
        }

        // This check sees the list after any removal above, so one call cannot both hide and show
        // the entry.
        if (GetMenuEntries()[3] != restoreDefaults && visible)
        {
            GetMenuEntries().Insert(3, restoreDefaults);
        }

        // The selection resets whenever the list changed, so a stale selected index cannot point
        // past the end or at a different entry.
        if (GetMenuEntries().Count != count)
        {
            SetSelectedIndex(0);
        }
    }

    /// <summary>
    /// Gives the color for one player's pieces under the current mode. Single-color modes use white
    /// for both players, paired modes split two colors between the players, and some modes swap
    /// which player gets which: Blue gives player 1 red and the other player blue, while Blue3
    /// reverses them.
    /// </summary>
    public Color GetEntryColor(bool player1)
    {
        Color color;

        if (GetDifficulty() == Difficulty.None)
        {
            // Difficulty.None uses mid-gray.
            color = new Color(Vector3.One * 0.5f);
        }
        else if (GetDifficulty() == Difficulty.Red || GetDifficulty() == Difficulty.Red2 || GetDifficulty() == Difficulty.Flash || GetDifficulty() == Difficulty.Flash2)
        {
            color = Color.White;
        }
        else if (GetDifficulty() == Difficulty.Blue || GetDifficulty() == Difficulty.Blue2)
        {
            color = player1 ? redColor : blueColor;
        }
        else if (GetDifficulty() == Difficulty.Purple || GetDifficulty() == Difficulty.Purple2)
        {
            color = player1 ? greenColor : purpleColor;
        }
        else if (GetDifficulty() == Difficulty.Blue3)
        {
            color = player1 ? blueColor : redColor;
        }
        else if (GetDifficulty() == Difficulty.Purple3)
        {
            color = player1 ? purpleColor : greenColor;
        }
        else
        {
            // Any mode value outside the listed cases throws.
            throw new InvalidOperationException();
        }
        return color;
    }

    #endregion

    #region Events

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!otherScreenHasFocus && !IsExiting())
        {
            GameHost.presenceMode = (GamerPresenceMode)51;
            // The camera is set again on every frame while this screen has focus.
            Camera.Current.LookAt(cameraPosition, cameraTarget);

            // Assigns only when the value differs, so NormalColor is not rewritten every frame.
            if (((ToggleEntry)GetMenuEntries()[1]).HasFocus != (GetDifficulty() != Difficulty.None))
            {
                ((ToggleEntry)GetMenuEntries()[1]).HasFocus = GetDifficulty() != Difficulty.None;
            }
        }

        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void HandleInput(InputState input)
    {
        // Input is ignored until the transition position reaches zero, so entries cannot change
        // while the screen is still moving in or out.
        if (GetTransitionPosition() <= 0f)
        {
            base.HandleInput(input);
        }
    }

    protected override void OnItemConfirm(int entryIndex, PlayerIndex playerIndex)
    {
        // Compared by reference, because the entry's index shifts when it is hidden.
        if (GetMenuEntries()[entryIndex] == restoreDefaults)
        {
            GameHost.GetCoinSound().Play();

            GetScreenManager().AddScreen(new PauseScreen(GetScreenManager()), GetControllingPlayer());
        }

        // The last entry is the blank confirm item added in the constructor; selecting it leaves
        // the menu.
        if (entryIndex == GetMenuEntries().Count - 1)
        {
            OnConfirm(playerIndex);
        }

        base.OnItemConfirm(entryIndex, playerIndex);
    }

    protected override void OnConfirm(PlayerIndex playerIndex)
    {
        ExitScreen();
        base.OnConfirm(playerIndex);
        // Saving runs after the base confirm handling. WriteLines swallows storage failures, so
        // exiting still completes.
        WriteLines();
    }

    protected override void LayoutItems()
    {
        Vector3 position;
        // The horizontal slide grows with the transition position, and its sign flips after each
        // entry, so neighboring entries slide from opposite sides.
        float offset = GetTransitionPosition() * 50f;
        float distance;
        int index;

        foreach (MenuItem item in GetMenuEntries())
        {
            // Entries that have no font yet get the screen manager's font on their first layout.
            if (item.Font == null)
            {
                item.Font = GetScreenManager().GetFont();
            }

            index = GetMenuEntries().IndexOf(item);
            // With five entries, index 2 gets t = 2 / 4 = 0.5, halfway between topPosition and
            // bottomPosition.
            position = Vector3.Lerp(topPosition, bottomPosition, index / (GetMenuEntries().Count - 1f));

            item.SetDirection(itemDirection);
            // Earlier entries are pushed farther along itemDirection, from six heights for index 0
            // down to two heights for index 4, plus up to two heights more from the pulse.
            distance = item.GetHeight() * (6 - index) + 2f * item.GetHeight() * GetPulse();

            // The transition offset moves only X; depth is set separately from the Z component.
            item.SetPosition(new Vector2(offset + position.X + itemDirection.X * distance, position.Y + itemDirection.Y * distance));
            item.SetDepth(position.Z + itemDirection.Z * distance);

            offset = -offset;
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Returns three trimmed lines from the options file. A missing file gives three nulls, and a
    /// short file leaves the remaining slots null because ReadLine returns null at the end of the
    /// stream.
    /// </summary>
    private string[] ReadLines()
    {
        string[] strings = new string[3];

        using (IsolatedStorageFile isolatedStorageFile = GameHost.OpenStorage(false))
        {
            if (isolatedStorageFile.FileExists("opt.txt"))
            {
                using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageFile.OpenFile("opt.txt", FileMode.Open))
                {
                    using (StreamReader streamReader = new StreamReader(isolatedStorageFileStream))
                    {
                        for (int i = 0; i < strings.Length; i++)
                        {
                            string line = streamReader.ReadLine();
                            strings[i] = line == null ? null : line.Trim();
                        }
                    }
                }
            }
        }

        return strings;
    }

    /// <summary>
    /// Writes the mode, duration and music labels in the order ReadLines and the constructor
    /// expect, replacing any existing file.
    /// </summary>
    private void WriteLines()
    {
        string mode = puzzleModes[(int)GetDifficulty()];
        string time = endingCriteria[((TextCycler)GetMenuEntries()[1]).GetCurrentIndex()];
        string music = musicModes[((TextCycler)GetMenuEntries()[2]).GetCurrentIndex()];

        try
        {
            // Any exception while opening or writing storage is caught and dropped, which leaves
            // the previous file, or none.
            using (IsolatedStorageFile isolatedStorageFile = GameHost.OpenStorage(true))
            {
                using (IsolatedStorageFileStream isolatedStorageFileStream = isolatedStorageFile.OpenFile("opt.txt", FileMode.Create))
                {
                    using (StreamWriter streamWriter = new StreamWriter(isolatedStorageFileStream))
                    {
                        streamWriter.WriteLine(mode);
                        streamWriter.WriteLine(time);
                        streamWriter.WriteLine(music);
                    }
                }
            }
        }
        // can't access storage, oh well
        catch { }
    }

    private void OnMusicChanged(object sender, ValueChangedArgs e)
    {
        // The volume is set only when MediaPlayer reports that the game has control of playback;
        // otherwise the change is skipped.
        if (MediaPlayer.GameHasControl)
        {
            MediaPlayer.Volume = GetVolume();
        }
    }

    #endregion

    #region Nested Types

    private sealed partial class ToggleEntry : TextCycler
    {
        #region Fields

        private bool hasFocus;

        private int lastValue = 1;

        #endregion

        #region Initialization

        /// <summary>
        /// Uses endingCriteria as its choices, so the saved duration text selects the starting
        /// index.
        /// </summary>
        public ToggleEntry(bool hasFocus, string value)
            : base("{0}", endingCriteria, value)
        {
            HasFocus = hasFocus;

            // With no saved value, it starts at index 3, "9 Minutes", and rebuilds the shown text
            // to match.
            if (value == null)
            {
                SetCurrentIndex(3);
                SetText(BuildText());
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Without focus the entry ignores input and is drawn faded.
        /// </summary>
        public bool HasFocus
        {
            get { return hasFocus; }
            set
            {
                hasFocus = value;
                // Unfocused entries are drawn at 35% white.
                NormalColor = value ? Color.White : Color.White * 0.35f;
            }
        }

        #endregion

        #region Events

        public override void HandleInput(PlayerIndex playerIndex)
        {
            if (HasFocus)
            {
                base.HandleInput(playerIndex);
            }
        }

        #endregion
    }

    #endregion
}
