/*
 * Ties one level's table to its best score and label, and manages static slot arrays for each kind
 * that are filled from content files and saved to isolated storage. Initialize must run once
 * before anything else. It loads two special entries and fills every slot from numbered level XML
 * files. It then reads each save file into the slots and migrates progress when the stored version
 * is not 1. Save and CountCompleted index AllSlots, saveFiles and completedCounts by (int)kind, so
 * each kind's value has to match its array position.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Xml;

internal sealed class ScoreEntry
{
    private int score;
    private string label;

    public readonly PinballTable Stage;
    public readonly ButtonCode Kind;
    public readonly int Rank;

    /// <summary>
    /// These hold 26, 10 and 0 slots; the last array is empty, so it loads, saves and counts
    /// nothing.
    /// </summary>
    public static readonly ScoreEntry[] FirstSlots = new ScoreEntry[26];
    public static readonly ScoreEntry[] SecondSlots = new ScoreEntry[10];
    public static readonly ScoreEntry[] ThirdSlots = new ScoreEntry[0];
    public static readonly ScoreEntry[][] AllSlots = {
			FirstSlots, SecondSlots, ThirdSlots
		};
	private static readonly string[] saveFiles = {
			Resources.LevelSaveFile, Resources.ChallengeSaveFile, Resources.EditorSaveFile
		};
    /// <summary>
    /// A value of -1 means the count for that kind is stale. CountCompleted fills it in, and Update
    /// and ResetAll mark it stale again.
    /// </summary>
    private static readonly int[] completedCounts = { -1, -1, -1 };

    // Static variables
    private static ScoreEntry first;
    /// <summary>
    /// Set only by LoadSpecialStages, as kind X entries of rank 0.
    /// </summary>
    private static ScoreEntry second;

    private ScoreEntry(PinballTable stage, ButtonCode kind, int initialScore, string initialLabel, int rank)
    {
        this.Stage = stage;
        this.Kind = kind;
        this.SetScore(initialScore);
        this.SetLabel(initialLabel);
        this.Rank = rank;
    }

    public int GetScore()
    {
        return this.score;
    }

    public static ScoreEntry GetFirst()
    {
        return ScoreEntry.first;
    }

    private void SetScore(int value)
    {
        this.score = value;
    }

    private static void SetFirst(ScoreEntry value)
    {
        ScoreEntry.first = value;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public static ScoreEntry GetSecond()
    {
        return ScoreEntry.second;
    }

    private void SetLabel(string value)
    {
        this.label = value;
    }

    private static void SetSecond(ScoreEntry value)
    {
        ScoreEntry.second = value;
    }

    public int GetRemaining()
    {
        // Entries of kind X have no remaining bonus; for the others a negative difference is
        // clamped, so 5 completed against a limit of 3 gives 0.
        if (this.Kind != ButtonCode.X)
        {
            return Math.Max(0, this.Stage.BonusLimit - ScoreEntry.CountCompleted(this.Kind));
        }
        return 0;
    }

    public bool IsUnlocked()
    {
        if (this.Kind == ButtonCode.A)
        {
            // For kind A, ranks 0, 2, 3, 4, 5, 7 and 8 are unlocked, while rank 1, rank 6 and
            // ranks from 9 up stay locked.
            return (this.Rank < 6 && this.Rank != 1) || this.Rank == 7 || this.Rank == 8;
        }
        // Kind B unlocks only ranks 0 to 2; any other kind unlocks every rank below 1000.
        return this.Rank < ((this.Kind == ButtonCode.B) ? 3 : 1000);
    }

    public void Update(int newScore, string newLabel)
    {
        // Any change marks this kind's cached completion count as stale.
        completedCounts[(int)this.Kind] = -1;

        // A zero score clears the label and skips the lower-score check.
        if (newScore == 0)
        {
            this.SetScore(0);
            this.SetLabel(null);
            return;
        }

        // An equal score is accepted; only a lower one throws.
        if (this.GetScore() > newScore)
        {
            throw new InvalidOperationException(Resources.LogicError_DontBoostChallengeHighScores);
        }

        this.SetScore(newScore);
        this.SetLabel(newLabel);
    }

    public static int CountCompleted(ButtonCode kind)
    {
        // Each entry counts from 0 to 4: one for any positive score, plus one for each of the
        // first three thresholds reached. For example, with thresholds 100, 200 and 300, a score
        // of 250 counts 3.
        if (completedCounts[(int)kind] == -1)
        {
            ScoreEntry[] entries = ScoreEntry.AllSlots[(int)kind];
            int count = 0;
            for (int i = 0; i < entries.Length; i++)
            {
                for (int step = 0; step < 4; step++)
                {
                    if ((step == 0 && entries[i].GetScore() > 0) || (step > 0 && entries[i].GetScore() >= entries[i].Stage.ScoreThresholds[step - 1]))
                    {
                        count++;
                    }
                }
            }
            completedCounts[(int)kind] = count;
        }

        return completedCounts[(int)kind];
    }

    public static void Initialize(Game game)
    {
        // A filled first slot means Initialize has already run.
        if (FirstSlots[0] != null)
        {
            throw new InvalidOperationException(Resources.InvalidOperation_SaveInitializedTwice);
        }
        ScoreEntry.LoadSpecialStages(game);

        // The loop runs to the longest array (26), and each array is guarded by its own length.
        for (int count = Math.Max(Math.Max(FirstSlots.Length, SecondSlots.Length), ThirdSlots.Length), index = 0; index < count; index++)
        {
            if (index < FirstSlots.Length)
                ScoreEntry.LoadStage(game, FirstSlots, index, Resources.LevelFilePrefix);
            if (index < SecondSlots.Length)
                ScoreEntry.LoadStage(game, SecondSlots, index, Resources.ChallengeFilePrefix);
            if (index < ThirdSlots.Length)
                ScoreEntry.LoadStage(game, ThirdSlots, index, Resources.EditorFilePrefix);
        }

        using (var storage = GameHost.OpenStorage(false))
        // Make sure saved game data is loaded
        {
            ScoreEntry.Load(FirstSlots, saveFiles[0], storage);
            ScoreEntry.Load(SecondSlots, saveFiles[1], storage);
            ScoreEntry.Load(ThirdSlots, saveFiles[2], storage);

            int version = ScoreEntry.ReadVersion(storage);
            // If the progress version has changed, migrate the progress and store the new version
            if (1 != version)
            {
                ScoreEntry.MigrateProgress(version);
                // The new version is written as "1", and only kind A is saved again, because
                // migration changes only FirstSlots.
                using (var stream = storage.CreateFile(Resources.ProgressVersionFile))
                using (StreamWriter writer = new StreamWriter(stream))
                    writer.Write(1);
                ScoreEntry.Save(ButtonCode.A);
            }
        }
    }

    public static void ResetAll()
    {
        // Every slot of every kind is zeroed, and each save file is rewritten with default lines.
        using (var storage = GameHost.OpenStorage(true))
            for (int i = 0; i < 3; i++)
            {
                completedCounts[i] = -1;
                ScoreEntry.ResetFile(ScoreEntry.AllSlots[i], ScoreEntry.saveFiles[i], storage);
            }
    }

    private static void MigrateProgress(int version)
    {
        // Only version 0 or lower migrates. The tutorial's slot and all later slots shift one
        // place up, the last slot's old data is dropped, and the tutorial slot is cleared. For
        // example, with the tutorial at 3, slot 4 receives the old slot 3.
        if (version > 0) return;

        int tutorial = 0;
        while (ScoreEntry.FirstSlots[tutorial].Stage.TableName != Resources.Leveltag_Tutorial)
            tutorial++;
        for (int i = ScoreEntry.FirstSlots.Length - 1; i > tutorial; i--)
        {
            ScoreEntry.FirstSlots[i].SetScore(ScoreEntry.FirstSlots[i - 1].GetScore());
            ScoreEntry.FirstSlots[i].SetLabel(ScoreEntry.FirstSlots[i - 1].GetLabel());
        }
        ScoreEntry.FirstSlots[tutorial].SetScore(0);
        ScoreEntry.FirstSlots[tutorial].SetLabel(Resources.Empty);
    }

    private static int ReadVersion(IsolatedStorageFile storage)
    {
        // With no version file, the absence of a level save means fresh progress (version 1),
        // while an existing level save means version 0.
        if (!storage.FileExists(Resources.ProgressVersionFile))
        {
            if (!storage.FileExists(ScoreEntry.saveFiles[0]))
                return 1;

            return 0;
        }

        using (var stream = storage.OpenFile(Resources.ProgressVersionFile, FileMode.Open))
        using (StreamReader reader = new StreamReader(stream))
            return Int32.Parse(reader.ReadToEnd().Trim());
    }

    private static void LoadSpecialStages(Game game)
    {
        // The special stage file names are built from the slot counts, 26 and 10.
        string path = Path.Combine(game.Content.RootDirectory, Resources.PathBase_TutorialLevel + ScoreEntry.FirstSlots.Length + Resources.PathEnd_LevelFile);
        using (XmlReader firstReader = XmlReader.Create(path))
            ScoreEntry.SetFirst(new ScoreEntry(new PinballTable(firstReader), ButtonCode.X, 0, null, 0));

        path = Path.Combine(game.Content.RootDirectory, Resources.PathBase_TutorialLevel + ScoreEntry.SecondSlots.Length + Resources.PathEnd_LevelFile);
        using (XmlReader secondReader = XmlReader.Create(path))
            ScoreEntry.SetSecond(new ScoreEntry(new PinballTable(secondReader), ButtonCode.X, 0, null, 0));
    }

    private static void LoadStage(Game game, ScoreEntry[] slots, int index, string prefix)
    {
        // The kind comes from which array is being filled: A for FirstSlots, B for SecondSlots,
        // and X otherwise.
        ButtonCode kind = (slots == ScoreEntry.FirstSlots ? ButtonCode.A : (slots == ScoreEntry.SecondSlots ? ButtonCode.B : ButtonCode.X));
        // Files are numbered from 1, so index 0 reads prefix + "1".
        string path = Path.Combine(game.Content.RootDirectory, prefix + (index + 1) + Resources.PathEnd_LevelFile);
        using(XmlReader reader = XmlReader.Create(path))
            slots[index] = new ScoreEntry(new PinballTable(reader), kind, 0, null, index);
    }

    private static void Load(ScoreEntry[] slots, string file, IsolatedStorageFile storage)
    {
        string line;
        int separator = 0;
        if (storage.FileExists(file))
        {
            using (var stream = storage.OpenFile(file, FileMode.Open))
            using (StreamReader reader = new StreamReader(stream))
            {
                for (int i = 0; i < slots.Length && !reader.EndOfStream; i++)
                {
                    // Blank lines and lines with no ':' are skipped without using up a slot. Lines
                    // past the last slot are ignored, and slots beyond the end of the file keep
                    // their current values.
                    if ((line = reader.ReadLine().Trim()).Length < 1 || (separator = line.IndexOf(':')) < 0)
                    {
                        i--;
                        continue;
                    }

                    // "1200:ABC" gives score 1200 and label "ABC". Int32.Parse throws when the
                    // text before the first colon is not a number.
                    slots[i].SetScore(Int32.Parse(line.Substring(0, separator)));
                    slots[i].SetLabel(line.Substring(separator + 1));
                }
            }

            return;
        }
        // A missing file resets the slots and creates the file with default lines.
        ScoreEntry.ResetFile(slots, file, storage);
    }

    public static void Save(ButtonCode kind)
    {
        string file = ScoreEntry.saveFiles[(int)kind];
        ScoreEntry[] entries = ScoreEntry.AllSlots[(int)kind];

        using (var storage = GameHost.OpenStorage(true))
        using (var stream = storage.CreateFile(file))
        using (StreamWriter writer = new StreamWriter(stream))
            for (int i = 0; i < entries.Length; i++)
                writer.WriteLine(entries[i].GetScore() + Resources.Sep_SaveFields + (entries[i].GetLabel() == null ? Resources.Empty : entries[i].GetLabel()));
    }

    private static void ResetFile(ScoreEntry[] slots, string file, IsolatedStorageFile storage)
    {
        using (var stream = storage.CreateFile(file))
        using (StreamWriter writer = new StreamWriter(stream))
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].SetScore(0);
                slots[i].SetLabel(null);
                writer.WriteLine(Resources.ProgressFile_Line_DefaultValue);
            }
    }
}
