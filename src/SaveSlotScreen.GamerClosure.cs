internal sealed partial class SaveSlotScreen
{
    private sealed partial class GamerClosure
    {
        /// <summary>
        /// Confirmed sign-in conflict: the new gamer becomes the active one and is registered.
        /// </summary>
        public void OnSignInConflict()
        {
            // Clearing the active gamer first keeps HandleGamerSignedIn from asking again.
            SetActiveGamer(null);
            HandleGamerSignedIn(Gamer);
        }
    }
}
