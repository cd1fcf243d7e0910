/// <summary>
/// SKELETON (contract): "restore defaults" from the options; confirming resets the saved progress
/// (ScoreEntry.ResetAll).
/// </summary>
internal sealed class PauseScreen : ConfirmDialog
{
    public PauseScreen(GameContext context) : base(null) { throw null; }
}
