/*
 * Loads a level from XML and runs its simulation: balls of a light, dark or neutral team fly in
 * depth toward panels, clear their cells, and return to movable paddles at the front. The
 * constructor parses one level element and its panel elements, and keeps a backup copy of every
 * panel so Reset can restore them. Each Update advances the clock, moves the balls, resolves panel
 * hits through PushBall and wall and paddle hits through BounceBall, and returns impact events in
 * a static list that is cleared and reused on every call. Once every panel is clear and no balls
 * remain, UpdateGameTime runs a timed finale that turns leftover time and unused balls into score
 * until IsDone turns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

internal sealed partial class PinballTable
{
    #region Static

    /// <summary>
    /// Built once by FillNameTables: each defined Cell value maps to its lowercase name.
    /// </summary>
    private static readonly Dictionary<Cell, string> cellNames = new Dictionary<Cell, string>();
    /// <summary>
    /// Three path tables, one for each Expression value from 0 to 2, built from cellNames with a
    /// different prefix each.
    /// </summary>
    public static readonly Dictionary<Cell, string>[] LocalizedNames = new Dictionary<Cell, string>[] { new Dictionary<Cell, string>(), new Dictionary<Cell, string>(), new Dictionary<Cell, string>() };
    /// <summary>
    /// Static and shared by every table: Update clears and refills it, so a list a caller got from
    /// one call changes on the next Update.
    /// </summary>
    private static readonly List<TableEvent> events = new List<TableEvent>();

    #endregion

    #region Fields

    public readonly int BoardWidth, BoardHeight, BoardDepth;
    public readonly string TableName;

    public readonly Expression[] BallTeams;
    public readonly List<Grid> Targets = new List<Grid>();
    /// <summary>
    /// Untouched copies of the loaded panels; Reset clones them back into Targets.
    /// </summary>
    private readonly List<Grid> backupPanels = new List<Grid>();
    public readonly List<Piece> Balls = new List<Piece>();
    public readonly List<Selector> Flippers = new List<Selector>();

    /// <summary>
    /// These defaults hold when the level omits lifeLost, panelDestroyed or comboBonus.
    /// </summary>
    public readonly int TimeLimit = 100;
    public readonly int BonusLimit = 50;
    public readonly int[] ScoreThresholds = new int[] { 100, 200, 350 };

    public readonly float BallSpeed = 6.99f;

    /// <summary>
    /// This value equals float.MinValue and marks that the finale has not started; UpdateGameTime
    /// tests for this exact value.
    /// </summary>
    private float endCountdown = -3.4028235E+38f;
    private float elapsed;

    /// <summary>
    /// Number of balls launched from BallTeams so far; the finale also advances it to count the
    /// unused balls.
    /// </summary>
    private int enterIndex;
    private int score;
    private bool completed;

    public string BackgroundName = "";
    public string MusicName = "";

    #endregion

    #region Initialization

    public PinballTable(XmlReader xml)
    {
        // The name tables are static and are filled only on the first construction.
        if (cellNames.Count < 1) FillNameTables();

        bool lvlBegin = false;

        while (xml.Read())
        {
            // Parsing stops at the closing level tag; any element other than level or panel
            // throws.
            if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "level")
            {
                break;
            }
            else if (xml.NodeType == XmlNodeType.Element)
            {
                if (xml.Name == "level")
                {
                    // A second level element in the same stream throws.
                    if (lvlBegin)
                    {
                        throw new Exception();
                    }

                    // The width, height, depth, entryDoorColors and paddleSpawns attributes are
                    // required; if one is missing, Parse or Split throws.
                    BoardWidth = int.Parse(xml["width"]);
                    BoardHeight = int.Parse(xml["height"]);
                    BoardDepth = int.Parse(xml["depth"]);

                    if (xml["hint"] != null) this.MusicName = xml["hint"];
                    if (xml["idea"] != null) this.BackgroundName = xml["idea"];

                    // The optional scales default to 0.85 and 4.55 and are parsed with invariant
                    // culture, so a decimal point is expected in any locale.
                    float xScale = xml["xScale"] == null ? 0.85f : float.Parse(xml["xScale"], System.Globalization.CultureInfo.InvariantCulture);
                    float yScale = xml["yScale"] == null ? 4.55f : float.Parse(xml["yScale"], System.Globalization.CultureInfo.InvariantCulture);
                    TableName = xml["cue"];

                    // One Expression per ball, in launch order; for example "light, dark" gives
                    // two balls, and the light one is launched first.
                    string[] strings = xml["entryDoorColors"].Split(',');
                    BallTeams = new Expression[strings.Length];

                    for (int i = 0; i < strings.Length; i++)
                    {
                        BallTeams[i] = GetExpression(strings[i].Trim().ToLowerInvariant());
                    }

                    // Exactly four comma-separated slots are read, so fewer than four throws. An
                    // empty slot leaves that paddle out and shifts the later paddles' list indexes
                    // down.
                    strings = xml["paddleSpawns"].Split(',');

                    for (int i = 0; i < 4; i++)
                    {
                        string entry;
                        if ((entry = strings[i].Trim().ToLowerInvariant()).Length >= 1)
                        {
                            Flippers.Add(new Selector(i < 2, i % 2 == 0, GetExpression(entry), BoardWidth, BoardHeight, xScale, yScale));
                        }
                    }

                    if (xml["comboBonus"] != null)
                    {
                        strings = xml["comboBonus"].Split(',');
                        // Replaces the default thresholds entirely, so the array length follows
                        // the attribute.
                        ScoreThresholds = new int[strings.Length];
                        for (int i = 0; i < ScoreThresholds.Length; i++)
                        {
                            ScoreThresholds[i] = int.Parse(strings[i]);
                        }
                    }

                    if (xml["lifeLost"] != null)
                    {
                        TimeLimit = int.Parse(xml["lifeLost"]);
                    }

                    if (xml["panelDestroyed"] != null)
                    {
                        BonusLimit = int.Parse(xml["panelDestroyed"]);
                    }

                    if (xml["paddleSpeed"] != null)
                    {
                        BallSpeed = float.Parse(xml["paddleSpeed"], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    lvlBegin = true;
                }
                else if (xml.Name == "panel")
                {
                    // The type attribute goes to GetExpression without lowercasing, so it must
                    // already be lowercase.
                    Targets.Add(new Grid(BoardWidth, BoardHeight, int.Parse(xml["i"]), GetExpression(xml["type"])));

                    // Only the text "false", in any letter case, marks a panel inactive.
                    if (xml["active"] != null && xml["active"].ToLowerInvariant() == "false")
                    {
                        Targets[Targets.Count - 1].IsActive = false;
                    }

                    // ReadString stops on the end tag, so the loop's Read does not skip the next node.
                    string text = xml.ReadString();
                    Targets[Targets.Count - 1].Set(text);

                    // The backup is copied after the cells are set, so Reset restores the loaded
                    // cells.
                    backupPanels.Add(new Grid(Targets[Targets.Count - 1]));
                }
                else
                {
                    throw new Exception();
                }
            }
        }

        // Running out of input before the closing level tag, or never seeing a level element, is a
        // format error.
        if (!lvlBegin || xml.NodeType != XmlNodeType.EndElement || xml.Name != "level")
        {
            throw new FormatException();
        }

        // Both lists get the same order, so the panels Reset copies back keep the order Update
        // relies on when it walks panels forward or backward by the ball's direction.
        Targets.Sort();
        backupPanels.Sort();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Clamped so that overtime reads as zero, never as a negative value.
    /// </summary>
    public float GetTimeLeft() { return Math.Max(0f, TimeLimit - elapsed); }

    public int GetScore() { return score; }
    private void SetScore(int value) { score = value; }

    public bool IsComplete() { return completed; }
    private void SetComplete(bool value) { completed = value; }

    /// <summary>
    /// Level completed
    /// </summary>
    public bool IsDone() { return IsComplete() && endCountdown <= 0f; }

    public void Reset()
    {
        // Paddles can move before the first launch, so they are put back before the check below.
        foreach (Selector flipper in Flippers)
        {
            flipper.target = flipper.origin;
            flipper.offset = flipper.anchor;
        }

        // A table that has not yet launched any ball is otherwise in its initial state.
        if (enterIndex == 0)
        {
            return;
        }

        // From here on, every field the simulation changes returns to its loaded value, including
        // the finale sentinel.
        elapsed = 0f;
        SetScore(0);
        enterIndex = 0;
        SetComplete(false);
        endCountdown = float.MinValue;

        Targets.Clear();
        Balls.Clear();

        // Fresh copies are made so the backups stay untouched for later resets.
        foreach (Grid backup in backupPanels)
        {
            Targets.Add(new Grid(backup));
        }
    }

    /// <summary>
    /// Falls as balls are launched and as the finale awards the unused ones.
    /// </summary>
    public int GetBallsRemaining() { return BallTeams.Length - enterIndex; }

    public bool HasBallsInPlay() { return Balls.Count > 0; }

    public bool AllTargetsHit()
    {
        for (int i = 0; i < Targets.Count; i++)
        {
            if (!Targets[i].IsCleared())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Index 0 is the next ball to launch, and 1 is the one after it.
    /// </summary>
    public Expression GetBall(int index) { return BallTeams[index + enterIndex]; }

    public void LaunchFromFirstFlipper()
    {
        LaunchBall(Flippers[0]);
    }

    public void LaunchBall(Selector flipper)
    {
        // Throws when there is no paddle or no ball left to launch.
        if (flipper == null)
        {
            throw new ArgumentNullException(StringTable.Get(286210891));
        }
        if (GetBallsRemaining() < 1)
        {
            throw new InvalidOperationException(StringTable.Get(286210907));
        }

        Vector2 position = flipper.offset;
        // The ball aims mostly into the board, tilted toward the side the paddle sits off-center
        // on. On a 10 by 10 board, a paddle at (5, 5) gives (0, 0, 2.5), straight in, while one at
        // (0, 10) gives about (-0.19, 0.19, 0.96) after normalizing.
        Vector3 direction = new Vector3(-0.5f + position.X / BoardWidth, -0.5f + position.Y / BoardHeight, 2.5f);
        direction.Normalize();

        // The ball starts at depth 0, and enterIndex moves past its color.
        Balls.Add(new Piece(BallTeams[enterIndex++], new Vector3(position.X, position.Y, 0f), BallSpeed * direction));
    }

    public void MoveFlippers(Vector2 xy1, Vector2 xy2, bool leftSide)
    {
        // Only paddles whose isLeftSide matches leftSide move; each one picks xy1 or xy2 by its
        // isRightSide flag.
        foreach (Selector flipper in Flippers)
        {
            if (flipper.isLeftSide == leftSide)
            {
                // The step is the input scaled by the paddle's depth and by 1/60.
                flipper.offset += flipper.depth * 0.016666668f * (flipper.isRightSide ? xy1 : xy2);

                // Keeps the center 0.25 inside the board; for a width of 8, X stays between 0.25
                // and 7.75.
                flipper.offset.X = MathHelper.Clamp(flipper.offset.X, 0.25f, BoardWidth - 0.25f);
                flipper.offset.Y = MathHelper.Clamp(flipper.offset.Y, 0.25f, BoardHeight - 0.25f);
            }
        }
    }

    public List<TableEvent> Update(float seconds)
    {
        // The clock runs only while balls are in play, so time between launches is not charged.
        if (HasBallsInPlay())
        {
            elapsed += seconds;
        }

        // Completion needs an empty field and every panel cleared; once set, only Reset clears it.
        if (!IsComplete() && Balls.Count <= 0 && AllTargetsHit())
        {
            SetComplete(true);
        }

        if (IsComplete())
        {
            UpdateGameTime(seconds);
        }

        // The list is cleared after the finale step, so a completed table returns an empty list.
        events.Clear();

        if (!IsComplete())
        {
            Microsoft.Xna.Framework.Point position;
            Vector3 normal;
            for (int j = 0; j < Balls.Count; j++)
            {
                Balls[j].Update(seconds);

                // Balls far outside the board box are dropped with a landing sound. For an 8 by 6
                // board, that means Z + Size at or below -10.5, X outside -4 to 12, or Y outside
                // -3 to 9. The index steps back so the ball that moves into this slot is not
                // skipped.
                if (Balls[j].Position.Z + Balls[j].Size <= -(BoardWidth + BoardHeight) * 0.75f || Balls[j].Position.Z > BoardDepth + 1.5f || Balls[j].Position.X > BoardWidth * 1.5f || Balls[j].Position.Y >= BoardHeight * 1.5f || Balls[j].Position.X < BoardWidth * -0.5f || Balls[j].Position.Y < BoardHeight * -0.5f)
                {
                    GameHost.GetLandSound().Play();
                    Balls.RemoveAt(j--);

                    continue;
                }
                else if (Balls[j].Position.Z + Balls[j].Size <= -0.25f)
                {
                    continue;
                }

                for (int i = 0; i < Targets.Count; i++)
                {
                    // Balls moving into the board test panels in sorted order, and returning balls
                    // test them in reverse; only the first panel that collides is handled this
                    // frame.
                    Grid panel = Balls[j].GetVelocity().Z > 0f ? Targets[i] : Targets[Targets.Count - (1 + i)];
                    if (panel.IsCollidable(Balls[j], out position, out normal))
                    {
                        Balls[j].SetVelocity(normal, 0f);

                        // A ball that gets through keeps going and adds to its chain. Balls
                        // spawned by PushBall are appended to Balls and handled later in this same
                        // loop.
                        if (PushBall(Balls[j], panel, ref position))
                        {
                            Balls[j].Stacks++;

                            events.Add(new TableEvent(TableEvent.ImpactKind.Panel, normal, Balls[j]));
                            break;
                        }
                        // played if the panel stops the ball
                        else
                        {
                            // The sound gets quieter with depth: a ball halfway in plays at 0.7 *
                            // (1 - 0.5) = 0.35.
                            GameHost.PlayToggleSound(true, 0.7f * (1f - Balls[j].Position.Z / BoardDepth), -1f, 0f);
                            break;
                        }
                    }
                }

                // A ball returned home is removed, and the next ball moves into its index.
                int ballCount = Balls.Count;
                BounceBall(j);
                j -= ballCount - Balls.Count;
            }
        }

        return events;
    }

    #region Helpers

    /// <summary>
    /// Runs only after completion. The first call clears any balls, starts the countdown at 1 and
    /// adds whole seconds of remaining time to the score; for example, 62.8 seconds left adds 62.
    /// </summary>
    private void UpdateGameTime(float seconds)
    {
        if (this.endCountdown == float.MinValue)
        {
            while (Balls.Count > 0)
            {
                Balls.RemoveAt(Balls.Count - 1);
            }
            endCountdown = 1f;
            this.SetScore(this.GetScore() + (int)this.GetTimeLeft());
            return;
        }

        // endCountdown falls by 1 every 5.5 seconds; IsDone turns true when it reaches 0.
        this.endCountdown -= seconds / 5.5f;
        float time = this.GetTimeLeft();

        if (time > 0f)
        {
            // Drains the remaining time faster as endCountdown shrinks, so the bonus display counts
            // down quickly.
            float subtraction = time * seconds * 1.1f / (this.endCountdown * 1.375f);

            // For example, 40 seconds left, a 0.016 second step and an endCountdown of 0.5 drain
            // 40 * 0.016 * 1.1 / 0.6875 ≈ 1.02 seconds of elapsed time.
            this.elapsed += subtraction;
        }

        // Unused balls are counted up at most one per call, each worth 5 points, spread over the
        // first 71% of the countdown. With 4 balls and enterIndex 2, the next award waits until 1
        // - endCountdown >= 0.355, about 1.95 seconds in.
        if (enterIndex < BallTeams.Length && 1f - this.endCountdown >= 0.71f * ((float)enterIndex / BallTeams.Length))
        {
            this.enterIndex++;
            this.SetScore(this.GetScore() + 5);
        }
    }

    /// <summary>
    /// Matches exact lowercase text only; anything else, including null, throws a FormatException.
    /// </summary>
    private static Expression GetExpression(string value)
    {
        if (value == "light")
        {
            return Expression.Light;
        }
        if (value == "dark")
        {
            return Expression.Dark;
        }
        if (value == "neutral")
        {
            return Expression.Neutral;
        }

        throw new FormatException();
    }

    private bool PushBall(Piece ball, Grid panel, ref Microsoft.Xna.Framework.Point position)
    {
        // A colored ball is stopped by a panel of the other color; neutral on either side lets the
        // hit through.
        if (ball.Team != Expression.Neutral && panel.Owner != Expression.Neutral && ball.Team != panel.Owner)
        {
            return false;
        }

        Cell panelPiece = panel.Cells[position.X, position.Y];
        // Cells at or below Sq3 in enum order step down one value per hit instead of clearing.
        if (panelPiece <= Cell.Sq3)
        {
            panel.Cells[position.X, position.Y] = panelPiece - 1;
        }
        else
        {
            // Other cells clear in one hit and may change the ball's team or spawn new balls.
            panel.Cells[position.X, position.Y] = Cell.Empty;

            if (panelPiece == Cell.BallDark)
            {
                ball.Team = Expression.Dark;
            }
            if (panelPiece == Cell.BallLight)
            {
                ball.Team = Expression.Light;
            }
            if (panelPiece == Cell.Ball1 || panelPiece == Cell.Ball3)
            {
                for (int i = 0; i < (panelPiece == Cell.Ball1 ? 1 : 3); i++)
                {
                    // Spawned balls fan out sideways with an X offset of 0.7 * (i - 1) / 2, so
                    // Ball3 adds balls at -0.35, 0 and +0.35, and Ball1 adds one ball at -0.35.
                    // Each one takes the hitting ball's current team.
                    Vector3 direction = ball.GetVelocity() + Vector3.UnitX * 0.7f * (i - 1) / 2f;
                    direction.Normalize();
                    Balls.Add(new Piece(ball.Team, ball.Position, BallSpeed * direction));
                }
            }
        }
        // True means the ball went through the hit, and the caller then counts it toward the
        // chain.
        return true;
    }

    /// <summary>
    /// Turns the ball back from the side, top, bottom and back walls when it touches one while
    /// moving outward, then checks the front plane for a paddle catch, which may remove the ball.
    /// </summary>
    private void BounceBall(int ballIndex)
    {
        Piece ball = Balls[ballIndex];

        Vector3 oldVelocity = ball.GetVelocity();
        // Holds the last wall normal applied, which becomes the event's position when the velocity
        // changed.
        Vector3 newVelocity = Vector3.Zero;

        if (ball.Position.X - ball.Size <= 0f && ball.GetVelocity().X < 0f)
        {
            ball.SetVelocity(newVelocity = Vector3.UnitX, 0f);
        }
        else if (ball.Position.X + ball.Size >= BoardWidth && ball.GetVelocity().X > 0f)
        {
            ball.SetVelocity(newVelocity = -Vector3.UnitX, 0f);
        }

        if (ball.Position.Y - ball.Size <= 0f && ball.GetVelocity().Y < 0f)
        {
            ball.SetVelocity(newVelocity = Vector3.UnitY, 0f);
        }
        else if (ball.Position.Y + ball.Size >= BoardHeight && ball.GetVelocity().Y > 0f)
        {
            ball.SetVelocity(newVelocity = -Vector3.UnitY, 0f);
        }

        // There is no wall at the front; a ball heading out that way is caught only by a paddle.
        if (ball.Position.Z + ball.Size >= BoardDepth && ball.GetVelocity().Z > 0f)
        {
            ball.SetVelocity(newVelocity = -Vector3.UnitZ, 0f);
        }

        if (ball.GetVelocity() != oldVelocity)
        {
            events.Add(new TableEvent(TableEvent.ImpactKind.Wall, newVelocity, ball));
        }

        // Paddles are tested only for a ball moving outward whose near edge has reached depth 0.
        if (ball.GetVelocity().Z < 0f && ball.Position.Z - ball.Size <= 0f)
        {
            foreach (Selector flipper in Flippers)
            {
                // The first paddle whose color matches and that touches the ball wins.
                if (Matches(flipper.target, ball.Team) && Touches(ball.Position, ball.Size, flipper.offset, flipper.scale))
                {
                    Vector2 newXyV = new Vector2(ball.Position.X - flipper.offset.X, ball.Position.Y - flipper.offset.Y);
                    // The sideways tilt grows with how far off-center the ball hits, capped at
                    // 0.2; with ball size 0.5 and paddle scale 1, a hit 0.75 away gives 0.2 * 0.5
                    // = 0.1.
                    float gentle = 0.2f * MathHelper.Clamp(newXyV.Length() / (ball.Size + flipper.scale), 0f, 1f);

                    // A dead-center hit leaves the zero vector as it is, since normalizing it
                    // would divide by zero.
                    if (newXyV.X != 0f || newXyV.Y != 0f)
                    {
                        newXyV.Normalize();
                    }
                    Vector3 normal = new Vector3(newXyV.X * gentle, newXyV.Y * gentle, 1f);

                    ball.SetVelocity(normal, 0f);

                    // The combo is scored from the panel hits since the last paddle return, and
                    // the chain resets below.
                    AwardCombo(ball);

                    events.Add(new TableEvent(TableEvent.ImpactKind.Flipper, normal, ball));
                    // TableEvent is a struct, so the value SetTeam returns is written back into
                    // the list slot.
                    events[events.Count - 1] = events[events.Count - 1].SetTeam(flipper.isLeftSide, flipper.isRightSide);

                    ball.Stacks = 0;

                    // While panels remain, the ball stays in play. Once all are clear, a returning
                    // ball is worth 5 points and is removed, which Update's index adjustment
                    // accounts for.
                    if (!AllTargetsHit())
                    {
                        break;
                    }

                    this.SetScore(this.GetScore() + 5);

                    Balls.RemoveAt(ballIndex);
                    break;
                }
            }
        }
    }

    private bool Matches(Expression flipper, Expression ball)
    {
        if (flipper == Expression.Neutral || ball == Expression.Neutral)
        {
            return true;
        }

        return flipper == ball;
    }

    // ball is assumed to be in the plane of the paddle:  0 >= ball.position.z >= -1

    private bool Touches(Vector3 ball, float ballRadius, Vector2 paddle, float paddleSize)
    {
        // Only depths strictly between -1 and 0 can touch.
        if (ball.Z >= 0f || ball.Z <= -1f)
        {
            return false;
        }

        // The ball's effective radius shrinks toward the edges of that slab: at Z = -0.5 the
        // factor is 1, at Z = -0.25 it is 0.5, which scales the radius by about 0.71, and it
        // reaches 0 at either edge.
        float radiusFactor = 1f - 2f * Math.Abs(ball.Z + 0.5f);
        ballRadius *= (float)Math.Sqrt(radiusFactor);

        Vector2 ballVector2 = new Vector2(ball.X, ball.Y);
        // Distance is measured in the XY plane only.
        return (ballVector2 - paddle).Length() < ballRadius + paddleSize;
    }

    /// <summary>
    /// Chain length maps to points as 0 → 0, 1 → 1, 2 → 3, 3 → 6, 4 → 8, 5 → 15 and 6 → 18.
    /// </summary>
    private void AwardCombo(Piece ball)
    {
        if (ball.Stacks == 2)
        {
            SetScore(this.GetScore() + 3);
        }
        else if (ball.Stacks >= 5)
        {
            SetScore(this.GetScore() + ball.Stacks * 3);
        }
        else if (ball.Stacks >= 3)
        {
            SetScore(this.GetScore() + ball.Stacks * 2);
        }
        else
        {
            SetScore(this.GetScore() + ball.Stacks);
        }
    }

    static void FillNameTables()
    {
        // Enum.ToString returns the number for an undefined value, so this walks Cell from 1 up to
        // the first value with no name; Cell 0 and anything after a gap are left out.
        for (int i = 1; ((Cell)i).ToString() != i.ToString(); i++)
        {
            cellNames.Add((Cell)i, ((Cell)i).ToString().ToLowerInvariant());
        }

        // fill collection with images
        for (int n = 0; n < 3; n++)
        {
            string start = "Panels/";

            // Tables 1 and 2 insert the lowercase first letter of that Expression's name; table 0
            // has no letter and gives "Panels/panel_" followed by the cell name.
            if (n != 0) start += ((Expression)n).ToString().ToLowerInvariant()[0];

            start += "panel_";

            foreach (KeyValuePair<Cell, string> kvp in cellNames)
            {
                LocalizedNames[n].Add(kvp.Key, start + kvp.Value);
            }
        }
    }

    #endregion

    #endregion

    #region Nested Types

    public partial struct TableEvent
    {
        #region Fields

        public readonly ImpactKind Kind;
        /// <summary>
        /// Callers store a surface normal or wall direction here, not a location.
        /// </summary>
        public readonly Vector3 Position;
        public readonly Piece Ball;
        public readonly ushort Hits;

        public bool IsNew;
        public bool IsPending;
        #endregion

        #region Initialization

        public TableEvent(ImpactKind kind, Vector3 position, Piece ball)
        {
            this.Kind = kind;
            this.Position = position;
            this.Ball = ball;
            // Captures the ball's chain count at the moment of the event; a paddle hit resets
            // Stacks right after creating its event.
            this.Hits = (ushort)ball.Stacks;

            // Every new event starts as both new and pending.
            this.IsNew = this.IsPending = true;
        }
        #endregion
    }

    #endregion
}
