using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

/// <summary>
/// Represents all of the user input of a single frame.
/// </summary>
public sealed class InputState
{
    /// <summary>
    /// Input stream of the keyboard of each player.
    /// </summary>
    public readonly KeyboardState[] KeyboardStates;

    /// <summary>
    /// Input stream of the GamePad of each player.
    /// </summary>
    public readonly GamePadState[] GamePadStates;

    /// <summary>
    /// Input stream of the keyboard of each player. It's the copy
    /// of the same object from the previous frame.
    /// </summary>
    public readonly KeyboardState[] PreviousKeyboardStates;

    /// <summary>
    /// Input stream of the GamePad of each player. It's the copy
    /// of the same object from the previous frame.
    /// </summary>
    public readonly GamePadState[] PreviousGamePadStates;

    /// <summary>
    /// Indicates if the controller has been connected or not.
    /// </summary>
    public readonly bool[] ConnectedPads;

    /// <summary>
    /// Touch state.
    /// </summary>
    public TouchCollection TouchState;

    /// <summary>
    /// Gestures.
    /// </summary>
    public readonly List<GestureSample> Gestures = new List<GestureSample>();

    /// <summary>
    /// Input switch that the game sets at start-up.
    /// </summary>
    public static bool Enabled;

    /// <summary>
    /// Creates a new input object.
    /// </summary>
    public InputState()
    {
        // Slot i holds PlayerIndex i, so every per-player array is sized for exactly four players,
        // One through Four.
        KeyboardStates = new KeyboardState[4];
        GamePadStates = new GamePadState[4];
        PreviousKeyboardStates = new KeyboardState[4];
        PreviousGamePadStates = new GamePadState[4];
        ConnectedPads = new bool[4];
    }

    /// <summary>
    /// Updates this input object with new info.
    /// </summary>
    public void Update()
    {
        // For each index...
        for (int i = 0; i < 4; i++)
        {
            // Store the previous inputs...
            PreviousKeyboardStates[i] = KeyboardStates[i];
            // The copy must happen before the new poll below, otherwise the current and previous
            // states would match and no edge-triggered press could ever be seen.
            PreviousGamePadStates[i] = GamePadStates[i];

            // Retrieve the new inputs...
            KeyboardStates[i] = Microsoft.Xna.Framework.Input.Keyboard.GetState((PlayerIndex)i);
            // Pads are polled even when disconnected; a disconnected pad reports no buttons down,
            // so it never produces a press.
            GamePadStates[i] = Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)i);

            // The flag is only ever set, never cleared, so it records that a pad was connected at
            // some point rather than that it is connected now.
            if (GamePadStates[i].IsConnected)
                ConnectedPads[i] = true;
        }

        // Retrieve the new touch and gestures
        TouchState = TouchPanel.GetState();

        // Gestures hold only this frame's samples, so the list is emptied even when no gestures
        // are enabled.
        Gestures.Clear();
        // With no gestures enabled nothing is read from the panel, and Gestures stays empty.
        if (TouchPanel.EnabledGestures != GestureType.None)
            while (TouchPanel.IsGestureAvailable)
                Gestures.Add(TouchPanel.ReadGesture());
    }

    /// <summary>
    /// Checks if the given key has been pressed this frame.
    /// </summary>
    /// <param name="key">Key to check.</param>
    /// <param name="player">Player to check.</param>
    /// <param name="executor">Player who has pressed the button.</param>
    /// <returns>True if the key's been pressed, false otherwise.</returns>
    public bool IsKeyPressed(Keys key, PlayerIndex? player, out PlayerIndex executor)
    {
        // If a player was specified...
        if (player != null)
        {
            // Executor is reported as the requested player even when the check returns false.
            executor = player.Value;
            // The index must be 0 to 3, since it selects a slot in the four-element state arrays.
            int index = (int)executor;

            // Check for key down and key up in their respective streams...
            return KeyboardStates[index].IsKeyDown(key) && PreviousKeyboardStates[index].IsKeyUp(key);
        }

        // Otherwise, check for all players...
        return IsKeyPressed(key, PlayerIndex.One, out executor) ||
            IsKeyPressed(key, PlayerIndex.Two, out executor) ||
            IsKeyPressed(key, PlayerIndex.Three, out executor) ||
            IsKeyPressed(key, PlayerIndex.Four, out executor);
    }

    /// <summary>
    /// Checks if the given button has been pressed this frame.
    /// </summary>
    /// <param name="button">Button to check.</param>
    /// <param name="player">Player to check.</param>
    /// <param name="executor">Player who has pressed the button.</param>
    /// <returns>True if the button's been pressed, false otherwise.</returns>
    public bool IsButtonPressed(Buttons button, PlayerIndex? player, out PlayerIndex executor)
    {
        // If a player was specified...
        if (player != null)
        {
            // As with keys, executor is the requested player whatever the result.
            executor = player.Value;
            int index = (int)executor;

            // Check for key down and key up in their respective streams...
            return GamePadStates[index].IsButtonDown(button) && PreviousGamePadStates[index].IsButtonUp(button);
        }

        // Otherwise, check for all players...
        return IsButtonPressed(button, PlayerIndex.One, out executor) ||
            IsButtonPressed(button, PlayerIndex.Two, out executor) ||
            IsButtonPressed(button, PlayerIndex.Three, out executor) ||
            IsButtonPressed(button, PlayerIndex.Four, out executor);
    }

    /// <summary>
    /// Checks if the user wants to accept.
    /// </summary>
    /// <param name="player">Player to check.</param>
    /// <param name="executor">Player who has pressed the button.</param>
    /// <returns>True if the user wants to accept, false otherwise.</returns>
    public bool IsConfirmPressed(PlayerIndex? player, out PlayerIndex executor)
    {
        // Short-circuiting stops at the first match, so executor is left naming the player that
        // matched; when nothing matches it ends up as PlayerIndex.Four from the last scan.
        return IsKeyPressed(Keys.Space, player, out executor) ||
            IsKeyPressed(Keys.Enter, player, out executor) ||
            IsButtonPressed(Buttons.A, player, out executor) ||
            IsButtonPressed(Buttons.Start, player, out executor);
    }

    /// <summary>
    /// Checks if the user wants to cancel.
    /// </summary>
    /// <param name="player">Player to check.</param>
    /// <param name="executor">Player who has pressed the button.</param>
    /// <returns>True if the user wants to cancel, false otherwise.</returns>
    public bool IsCancelPressed(PlayerIndex? player, out PlayerIndex executor)
    {
        // Escape and Back also count as pause, so one press can satisfy both the cancel and the
        // pause checks in the same frame.
        return IsKeyPressed(Keys.Escape, player, out executor) ||
            IsButtonPressed(Buttons.B, player, out executor) ||
            IsButtonPressed(Buttons.Back, player, out executor);
    }

    /// <summary>
    /// Checks if the user wants to go up.
    /// </summary>
    /// <param name="player">Player to check.</param>
    /// <returns>True if the user wants to go up, false otherwise.</returns>
    public bool IsUpPressed(PlayerIndex? player)
    {
        // The executor from the scan is discarded, so the caller only learns that someone pressed
        // up.
        PlayerIndex other;

        return IsKeyPressed(Keys.Up, player, out other) ||
            IsButtonPressed(Buttons.DPadUp, player, out other) ||
            IsButtonPressed(Buttons.LeftThumbstickUp, player, out other);
    }

    /// <summary>
    /// Checks if the user wants to go down.
    /// </summary>
    /// <param name="player">Player to check.</param>
    /// <returns>True if the user wants to go down, false otherwise.</returns>
    public bool IsDownPressed(PlayerIndex? player)
    {
        PlayerIndex other;

        // LeftThumbstickDown counts only on the frame the stick crosses the threshold, so holding
        // the stick down steps once.
        return IsKeyPressed(Keys.Down, player, out other) ||
            IsButtonPressed(Buttons.DPadDown, player, out other) ||
            IsButtonPressed(Buttons.LeftThumbstickDown, player, out other);
    }

    /// <summary>
    /// Checks if the user wants to pause.
    /// </summary>
    /// <param name="player">Player to check.</param>
    /// <returns>True if the user wants to pause, false otherwise.</returns>
    public bool IsPausePressed(PlayerIndex? player)
    {
        PlayerIndex other;

        // Start also confirms, so a caller checking both on the same frame sees both fire.
        return IsKeyPressed(Keys.Escape, player, out other) ||
            IsButtonPressed(Buttons.Back, player, out other) ||
            IsButtonPressed(Buttons.Start, player, out other);
    }
}
