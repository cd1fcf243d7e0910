using System;

/// <summary>
/// SKELETON (contract): asks for confirmation; confirming runs the action.
/// </summary>
internal class ConfirmDialog : TransitionScreen
{
    public ConfirmDialog(Action onConfirm) { throw null; }
}
