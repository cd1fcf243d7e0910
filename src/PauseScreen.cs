/// <summary>
/// "restore defaults" from the options; confirming resets the saved progress
/// (ScoreEntry.ResetAll).
/// </summary>
internal sealed class PauseScreen : ConfirmDialog
{
    public PauseScreen(GameContext context) : base(RestoreDefaults)
    {
    }

    /// <summary>
    /// Resets the progress and lets the level items work out their state again.
    /// </summary>
    private static void RestoreDefaults()
    {
        ScoreEntry.ResetAll();
        GameHost.GetOverlay().ScrollBy(-1);
    }
}
