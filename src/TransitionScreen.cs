/*
 * Base for menu screens whose entries slide in from the sides: entry and exit each take 650 ms,
 * input is ignored until the transition position reaches 0, and each Update refreshes a pulse that
 * LayoutItems uses to push selected entries out. Draw2 lays out the entries and draws the selected
 * one last; confirms add a rumble.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


// ReSharper disable InconsistentNaming

internal class TransitionScreen : GameScreen
{
    private float pulse;

    public TransitionScreen()
        : base(string.Empty)
    {
        TimeSpan duration;
        SetTransitionOnTime(duration = TimeSpan.FromMilliseconds(650d));
        SetTransitionOffTime(duration);
    }

    public override void HandleInput(InputState input)
    {
        if (GetTransitionPosition() <= 0f)
        {
            base.HandleInput(input);
        }
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        // Triangle wave from 1 at each second's start to 0 at 500 ms and back toward 1; 250 ms
        // gives 0.5.
        SetPulse(Math.Abs(gameTime.TotalGameTime.Milliseconds - 500f) / 500f);

        base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void Draw2(GameTime gameTime)
    {
        // Layout runs per draw so positions follow the current transition and pulse.
        LayoutItems();

        for (int index = 0; index < GetMenuEntries().Count; index++)
        {
            if (index != GetSelectedIndex())
            {
                GetMenuEntries()[index].Draw(this, index == GetSelectedIndex(), gameTime);
            }
        }
        if (GetMenuEntries().Count > 0)
        {
            GetMenuEntries()[GetSelectedIndex()].Draw(this, true, gameTime);
        }
    }

    protected override void LayoutItems()
    {
        // Start x is position squared times 15; flipping its sign per entry sends alternate
        // entries off opposite sides, meeting at x 0 when the transition ends.
        var position = new Vector3(GetTransitionPosition() * GetTransitionPosition() * 15f, 3f, -1.3f);
        foreach (MenuItem item in GetMenuEntries())
        {
            // Entries move along their offset direction by fade times (1 + 2.5 × pulse), so with a
            // fade of 1 they swing between 1 and 3.5 units.
            Vector3 offset = item.GetOffsetDirection() * item.GetSelectionFade() + item.GetOffsetDirection() * item.GetSelectionFade() * GetPulse() * 2.5f;
            item.SetPosition(new Vector2(position.X + offset.X, position.Y + offset.Y));
            item.SetDepth(position.Z + offset.Z);
            position.Y = position.Y - item.GetSize().Y * 1.2f;
            position.X = -position.X;
        }
    }

    protected float GetPulse()
    {
        return this.pulse;
    }

    private void SetPulse(float value)
    {
        this.pulse = value;
    }

    protected override void OnConfirm(PlayerIndex player)
    {
        Bootstrapper.Rumble(player);
        GameHost.GetCoinSound().Play();

        base.OnConfirm(player);
    }

    protected override void OnItemConfirm(int index, PlayerIndex player)
    {
        Bootstrapper.Rumble(player);

        base.OnItemConfirm(index, player);
    }
}
