/// <summary>
/// SKELETON (contract): the upsell screen shown in trial mode. Nothing here ends trial mode.
/// </summary>
internal sealed class TrialPurchaseScreen : TransitionScreen
{
    public TrialPurchaseScreen(GameContext context) { throw null; }
}
