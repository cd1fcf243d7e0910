/*
 * Records a wall-clock stamp and the slow-running flag on every game update into two 150-slot ring
 * buffers, and derives frame statistics from them on request. Update writes at m_CurrentIndex and
 * then advances it, so that slot holds the oldest stamp and the slot before it the newest. Until
 * 150 updates have run, unwritten slots hold zero stamps and false flags, so the results reach
 * back to construction.
 */
using System;
using Microsoft.Xna.Framework;

internal sealed class FrameTimer : GameComponent {
    private const int FRAMES_CONSIDERED_FOR_FPS = 150;

    /// <summary>
    /// Stamps are stored as UTC time elapsed since this moment.
    /// </summary>
    private readonly DateTime m_InitTime;
    private readonly TimeSpan m_TimesPerUpdate = TimeSpan.Zero;
    private TimeSpan[] m_TimeValues = new TimeSpan[FRAMES_CONSIDERED_FOR_FPS];
    private bool[] m_SlowRunning = new bool[FRAMES_CONSIDERED_FOR_FPS];
    private int m_CurrentIndex = 0;

    public FrameTimer(Game game, TimeSpan intentedFrameTime)
        : base(game) {
        m_TimesPerUpdate = intentedFrameTime;
        m_InitTime = DateTime.Now.ToUniversalTime();
    }

    public override void Update(GameTime gameTime) {
        m_SlowRunning[m_CurrentIndex] = gameTime.IsRunningSlowly;
        m_TimeValues[m_CurrentIndex] = DateTime.Now.ToUniversalTime() - m_InitTime;

        m_CurrentIndex = (m_CurrentIndex + 1) % FRAMES_CONSIDERED_FOR_FPS;
        base.Update(gameTime);
    }

    /// <summary>
    /// lower is the newest stamp and upper the oldest, so the span covers 149 intervals.
    /// </summary>
    public float GetFrameRate() {
        TimeSpan lower = m_TimeValues[m_CurrentIndex == 0 ?
                                        FRAMES_CONSIDERED_FOR_FPS - 1 : m_CurrentIndex - 1];
        TimeSpan upper = m_TimeValues[m_CurrentIndex == FRAMES_CONSIDERED_FOR_FPS ?
                                        0 : m_CurrentIndex];
        double seconds = (lower - upper).TotalSeconds / (FRAMES_CONSIDERED_FOR_FPS - 1);

        return (float) (1f / seconds);
    }

    /// <summary>
    /// Counts the stamps in the whole second before the newest stamp's second, comparing
    /// TimeSpan.Seconds values. For example, if slots 10 to 40 share one value and later slots
    /// share another, i stops at 9 and 40 - 9 = 31 is returned.
    /// </summary>
    public int GetFramesSinceSecondChange() {
        int i = (m_CurrentIndex == 0 ? FRAMES_CONSIDERED_FOR_FPS : m_CurrentIndex) - 1;
        int second = m_TimeValues[i].Seconds;
        int newest = i;

        // If all 150 stamps share one Seconds value, no second is complete yet and the count is 0.
        while (m_TimeValues[i].Seconds == second) {
            i = (i == 0 ? FRAMES_CONSIDERED_FOR_FPS : i) - 1;
            if (i == newest) return 0;
        }

        int j;
        second = m_TimeValues[j = i].Seconds;

        while (m_TimeValues[i].Seconds == second) {
            i = (i == 0 ? FRAMES_CONSIDERED_FOR_FPS : i) - 1;
        }

        return j > i ? j - i : j + (FRAMES_CONSIDERED_FOR_FPS - i);
    }

    public float GetSlowFrameRatio() {
        int count = 0;
        for (int i = 0; i < FRAMES_CONSIDERED_FOR_FPS; i++) if (m_SlowRunning[i]) count ++;
        return (float) count / FRAMES_CONSIDERED_FOR_FPS;
    }

    public float GetAverageFrameDelay() {
        int i = (m_CurrentIndex + FRAMES_CONSIDERED_FOR_FPS - 1) % FRAMES_CONSIDERED_FOR_FPS;
        TimeSpan total = TimeSpan.Zero;
        int d = (i == 0 ? FRAMES_CONSIDERED_FOR_FPS : i) - 1;
        int r = i;
        while (d != i) {
            // Each term is one interval minus the intended update time. The result is therefore
            // the mean overrun in milliseconds, and it is negative when updates come early.
            total += m_TimeValues[r] - m_TimeValues[d] - m_TimesPerUpdate;
            r = d;
            d = d == 0 ? FRAMES_CONSIDERED_FOR_FPS : d;
            d--;
        }
        return (float) (total.TotalMilliseconds / (FRAMES_CONSIDERED_FOR_FPS - 1));
    }
    public float GetTotalLagMilliseconds() {
        int i = m_CurrentIndex == 0 ? FRAMES_CONSIDERED_FOR_FPS : m_CurrentIndex;
        i--;

        TimeSpan TotalTime = m_TimeValues[i] - m_TimeValues[m_CurrentIndex];
        // This is the span of the 149 intervals minus their intended total. With a 16.667 ms
        // target and a 2.6 s span, it gives about 2600 - 2483.3 = 116.7 ms.
        return (float) (TotalTime.TotalMilliseconds - m_TimesPerUpdate.TotalMilliseconds
                                                    * (FRAMES_CONSIDERED_FOR_FPS - 1));
    }
}
