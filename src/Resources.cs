/// <summary>
/// File names, prefixes, separators and messages.
/// </summary>
internal static class Resources
{
	internal const string LevelSaveFile = "levels.txt";
	internal const string ChallengeSaveFile = "challenges.txt";
	internal const string EditorSaveFile = "editor.txt";
	internal const string ProgressVersionFile = "version.txt";

	/// <summary>
	/// PathEnd_LevelFile carries its own leading dot, so it can be appended to a name with nothing
	/// in between.
	/// </summary>
	internal const string LevelFilePrefix = "level";
	internal const string ChallengeFilePrefix = "challenge";
	internal const string EditorFilePrefix = "editor";
	internal const string PathBase_TutorialLevel = "special";
	internal const string PathEnd_LevelFile = ".xml";

	/// <summary>
	/// ProgressFile_Line_DefaultValue is the digit 0 followed by this same separator, so a change
	/// here must be made there too.
	/// </summary>
	internal const string Sep_SaveFields = ":";
	internal const string ProgressFile_Line_DefaultValue = "0:";
	/// <summary>
	/// Same value as string.Empty, usable where a compile-time constant is needed.
	/// </summary>
	internal const string Empty = "";
	internal const string Leveltag_Tutorial = "tutorial";

	internal const string LogicError_DontBoostChallengeHighScores = "A best score may not go down.";
	internal const string InvalidOperation_SaveInitializedTwice = "Progress is already loaded.";

	internal const string MenuItem_Continue = "continue";
	internal const string MenuItem_Restart = "restart";
	internal const string MenuItem_MainMenu = "main menu";
}
