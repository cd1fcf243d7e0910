/// <summary>
/// The pages of CarouselMenu (Main must stay 0) and the transition states of
/// a GameScreen.
/// </summary>
public enum ScreenState
{
    Main,
    Detail,
    Screenshots,
    Closed,
    TransitionOn,
    Active,
    TransitionOff,
    Hidden,
}
