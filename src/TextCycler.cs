/*
 * A menu item that cycles through a fixed list of strings and shows the chosen one through the
 * Prefix format. Each HandleInput moves to the next value and wraps back to the first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

class TextCycler : MenuItem {
    public readonly string Prefix;
    public readonly string[] Values;
    private int m_CurrentChoice;

    /// <summary>
    /// The initial index is the last option equal to select, or 0 when none matches. A null option
    /// throws ArgumentNullException. BuildText is virtual and runs here, before any subclass
    /// constructor body.
    /// </summary>
    public TextCycler(string label, string[] options, string select)
        : base(String.Empty) {
        Prefix = label;

        Values = new string[options.Length];
        for (int i = 0; i < Values.Length; i++) {
            if (options[i] == null) throw new ArgumentNullException("options");

            Values[i] = options[i];
            if (Values[i] == select)
                SetCurrentIndex(i);

        }
        SetText(BuildText());
    }

    public int GetCurrentIndex() {
        return m_CurrentChoice;
    }

    protected void SetCurrentIndex(int value) {
        m_CurrentChoice = value;
    }

    public override void HandleInput(PlayerIndex controller) {
        SetCurrentIndex(GetCurrentIndex() + 1);
        // For example, with three values, index 2 wraps back to 0.
        if (GetCurrentIndex() >= Values.Length)
            SetCurrentIndex(0);
        SetText(BuildText());
        base.HandleInput(controller);
    }

    protected virtual string BuildText() {
        // With an empty Values array, indexing here throws. Prefix is a format with the value as {0}.
        return String.Format(Prefix, Values[GetCurrentIndex()]);
    }
}
