/*
 * Renders and animates one pinball level inside a five-walled box. ChangeLevel records a requested
 * level, and Update advances a cross-fade timer; once that timer passes its midpoint,
 * ApplyPendingLevel sizes the walls, scoreboard and board renderer to the new stage, so the swap
 * happens while the faded items are fully transparent. Update also drives the camera, particles,
 * the countdown text, its warning sounds and the moving timer and score markers. Draw does nothing
 * until a level has been applied, then DrawScene layers opaque geometry, blended walls and
 * particles, and the HUD. LoadContent must run before a level is applied, because
 * ApplyPendingLevel uses the text billboards and emitters it creates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal sealed class PlayScene : DrawableGameComponent
{
	/// <summary>
	/// Last level requested through ChangeLevel; after it is applied it stays equal to currentLevel
	/// and is never cleared, which is how Update knows no swap is waiting.
	/// </summary>
	private ScoreEntry pendingLevel;
	
	/// <summary>
	/// Time since the last level request; Update stops adding once it reaches transitionDuration,
	/// so it can end one frame past it.
	/// </summary>
	private System.TimeSpan transitionTime = System.TimeSpan.Zero;
	
	internal bool IsStarted = false;
	
	private ScoreEntry currentLevel;
	
	private readonly CubeMesh cube;
	
	private readonly Billboard topWall = new Billboard(Vector3.Zero, 1f, 1f,
		-Vector3.UnitY + Vector3.UnitZ * -1e-06f, false, true);
	
	private readonly Billboard bottomWall = new Billboard(Vector3.Zero, 1f, 1f,
		Vector3.UnitY + Vector3.UnitZ * -1e-06f, false, true);
	
	private readonly Billboard leftWall = new Billboard(Vector3.Zero, 1f, 1f,
		Vector3.UnitX, false, true);
	
	private readonly Billboard rightWall = new Billboard(Vector3.Zero, 1f, 1f,
		-Vector3.UnitX, false, true);
	
	private readonly Billboard backWall = new Billboard(Vector3.Zero, 1f, 1f,
		-Vector3.UnitZ, false, true);
	
	private readonly Billboard flash = new Billboard(Vector3.Zero, 1f, 1f,
		-Vector3.UnitZ, false, true);
	
	/// <summary>
	/// Five ball guides in wall order top, bottom, left, right, back, built lazily by CreateGuides;
	/// a null entry 0 is the signal to rebuild them.
	/// </summary>
	private Billboard[] guides = new Billboard[5];
	
	/// <summary>
	/// One 1x1 single-colour texture per defined Expression value, filled in LoadContent and used
	/// to tint balls by team.
	/// </summary>
	internal readonly Dictionary<Expression, Texture2D> TeamTextures =
		new Dictionary<Expression, Texture2D>();
	
	/// <summary>
	/// Flash icons indexed by a selector's target, plus 3 for selectors not on the right side; the
	/// load order in LoadContent fixes this layout.
	/// </summary>
	internal readonly Texture2D[] Icons = new Texture2D[6];
	
	private TextBillboard timerText;
	
	private BoardRenderer board;
	
	/// <summary>
	/// Cell textures keyed by asset name, so each name is loaded from content only once.
	/// </summary>
	private readonly Dictionary<string, Texture2D> textureCache =
		new Dictionary<string, Texture2D>();
	
	private Matrix view, projection;
	
	private ParticleEmitter stars;
	
	private ParticleEmitter orbit;
	
	private ParticleRenderer particles;
	
	private SpriteBatch spriteBatch;
	
	private ScoreBillboard scoreText;

	/// <summary>
	/// The defaults only last until the first level is applied, which scales both spreads to the
	/// board and flipper size.
	/// </summary>
	private float burstSpread = 2.0f, impactSpread = 2.0f;
	
	private static readonly System.TimeSpan transitionDuration =
		System.TimeSpan.FromSeconds(0.621);
	
	/// <summary>
	/// Half of the 0.621 s fade, 0.3105 s: the moment the fade alpha reaches zero and the pending
	/// level is swapped in.
	/// </summary>
	private static readonly System.TimeSpan transitionMidpoint =
		System.TimeSpan.FromSeconds(transitionDuration.TotalSeconds / 2.0);
	
	/// <summary>
	/// Shared by all instances: caches the m:ss string for each whole second so the countdown does
	/// not build a new string every frame.
	/// </summary>
	private static readonly Dictionary<int, string> timeTexts =
		new Dictionary<int, string>();
	
	internal PlayScene(Game game) : base(game)
	{
		// The cube starts without a texture; LoadContent gives it the neutral team texture.
		cube = new CubeMesh(null, Vector3.Zero, 0.9f);
	}
	
	protected override void LoadContent()
	{
		spriteBatch = new SpriteBatch(Game.GraphicsDevice);
		SpriteFont font = Game.Content.Load<SpriteFont>("Fonts/Arial16");
		timerText = new TextBillboard(Game.GraphicsDevice, font,
			font.MeasureString("99") * 0.8f, Vector3.Zero, 1f,
			0.7f, -Vector3.UnitZ, false, true);
		scoreText = new ScoreBillboard(Game.GraphicsDevice, font, Vector3.Zero);
		
		leftWall.SetRotated(true);
		rightWall.SetRotated(true);
		// Counting up from 0, an Expression value prints as a name only when it is a defined
		// member, so the loop stops at the first integer without one; each defined value gets a
		// texture filled with its palette colour.
		for (int team = 0; team < int.MaxValue && ((Expression) team).ToString() != team.ToString(); team++)
		{
			TeamTextures.Add((Expression) team, new Texture2D(Game.GraphicsDevice, 1, 1));
			TeamTextures[(Expression) team].SetData(new Color[] { GameHost.palette[team] });
		}
		cube.SetTexture(TeamTextures[Expression.Neutral]);
		
		stars = new ParticleEmitter(System.TimeSpan.FromSeconds(0.51f), new Vector3(-2.0f, 0.55f, 50.0f),
			new Vector3(0.5f, -0.65f, -50f), 5f, 4f, System.TimeSpan.FromSeconds(4.0),
			System.TimeSpan.FromSeconds(7.5), Game.Content.Load<Texture2D>("Textures/Marbles/Star"),
			Vector2.One * 0.13f);
		orbit = new OrbitingEffect(System.TimeSpan.FromSeconds(1.15543), new Vector3(1.0f, 5.0f, 12.0f), 26.0f,
			Game.Content.Load<Texture2D>("Textures/Marbles/Star"),
			Vector2.One * 0.285f, 0.3926991f);
		particles = new ParticleRenderer(Game);
		
		Icons[0] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-1");
		Icons[1] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-2");
		Icons[2] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-in-1");
		Icons[3] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-in-2");
		Icons[4] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-out-1");
		Icons[5] = Game.Content.Load<Texture2D>("Textures/cannon-UPDATE-out-2");
		
		base.LoadContent();
	}
	
	internal static Model GetPieceModel()
	{
		return GameHost.GetEnemyModel();
	}
	
	internal ScoreEntry GetCurrentLevel()
	{
		return currentLevel;
	}
	
	private void SetCurrentLevel(ScoreEntry entry)
	{
		currentLevel = entry;
	}
	
	private Vector3 GetBoardCenter()
	{
		// Half the board's width and height; stage positions are shifted by this so the board is
		// drawn centred on the origin. Needs a current level.
		return 0.5f * new Vector3(GetCurrentLevel().Stage.BoardWidth, GetCurrentLevel().Stage.BoardHeight, 0f);
	}
	
	internal void ChangeLevel(ScoreEntry entry)
	{
		if (entry == null)
		{
			entry = ScoreEntry.GetFirst();
		}
		// Repeating a request never restarts the fade; asking again for the level already shown
		// only refreshes the board renderer from its stage.
		if (GetCurrentLevel() == entry || pendingLevel == entry)
		{
			if (entry == GetCurrentLevel())
			{
				board.SetLevel(GetCurrentLevel().Stage);
			}
			return;
		}
		// A level requested earlier is applied at once before being replaced, so the walls and
		// scoreboard always match an applied level.
		if (pendingLevel != null)
		{
			ApplyPendingLevel();
		}
		pendingLevel = entry;
		// Resetting the timer starts a new fade-out; Update swaps the level in at
		// transitionMidpoint.
		IsStarted = false;
		transitionTime = System.TimeSpan.Zero;
	}
	
	internal void HandleTableEvent(PinballTable.TableEvent tableEvent)
	{
		if (tableEvent.Kind == PinballTable.TableEvent.ImpactKind.Silent)
		{
			return;
		}
		// Random depth offset between -0.1 and 0.1, added to every emission direction of this
		// event.
		Vector3 jitter = Vector3.UnitZ * (float)(GameHost.random.NextDouble() - 0.5) * 0.2f;
		
		if (tableEvent.Kind == PinballTable.TableEvent.ImpactKind.Burst)
		{
			// Bursts emit one more batch per 2.1 hits, up to 11; e.g. 9 hits gives (int)4.28 = 4,
			// so steps 0-4 emit with strengths 0.2, 0.21, 0.24, 0.29, 0.36 and last arguments 777
			// to 1377.
			for (int step = 0; step <= System.Math.Min(10, (int) (tableEvent.Hits / 2.1f)); step++)
			{
				float fraction = step / 10f;
				float strength = fraction * fraction + 0.2f;
				// The hit point is the event position scaled by the ball's size around its centre,
				// then moved into board-centred coordinates.
				particles.Emit(tableEvent.Ball.Position + tableEvent.Position * tableEvent.Ball.Size - GetBoardCenter(),
					Vector3.Forward + jitter, burstSpread, strength, 4, 777 + step * 150);
			}
		}
		else
		{
			// Strength grows from 0.35 and is full from 7 hits on; e.g. 3.5 hits gives 0.675.
			float strength = 0.35f + 0.65f * System.Math.Min(1f, tableEvent.Hits / 7f);
			
			// One to four waves by the ball's Stacks: 12 stacks gives (12+3)/5 = 3, so four waves,
			// each at 0.75 times the previous strength, and only the fourth passes 2 rather than 1
			// as the fifth argument.
			for (int wave = 0; wave <= System.Math.Min(3, (tableEvent.Ball.Stacks + 3) / 5); wave++)
			{
				particles.Emit(tableEvent.Ball.Position + tableEvent.Position * tableEvent.Ball.Size - GetBoardCenter(), tableEvent.Position + jitter, impactSpread, strength, wave / 3 + 1, 1150);
				strength *= 0.75f;
			}
		}
	}
	
	private void ApplyPendingLevel()
	{
		SetCurrentLevel(pendingLevel);
		// Half of width, height and depth; the box spans x and y between minus and plus these
		// halves and z from 0 to the full depth.
		Vector3 halfExtent = GetBoardCenter() +
			Vector3.UnitZ * GetCurrentLevel().Stage.BoardDepth * 0.5f;
		
		// Each side wall sits at half depth so it covers z from 0 to the depth; the back wall
		// closes the box at z equal to the depth.
		topWall.SetPosition(new Vector3(0.0f, halfExtent.Y, halfExtent.Z));
		topWall.SetSize(halfExtent.X * 2.0f, halfExtent.Z * 2.0f);

		bottomWall.SetPosition(new Vector3(0.0f, -halfExtent.Y, halfExtent.Z));
		bottomWall.SetSize(halfExtent.X * 2.0f, halfExtent.Z * 2.0f);
		
		leftWall.SetPosition(new Vector3(-halfExtent.X, 0f, halfExtent.Z));
		leftWall.SetSize(halfExtent.Z * 2.0f, halfExtent.Y * 2.0f);
		
		rightWall.SetPosition(new Vector3(halfExtent.X, 0f, halfExtent.Z));
		rightWall.SetSize(halfExtent.Z * 2.0f, halfExtent.Y * 2.0f);
		
		backWall.SetPosition(new Vector3(0.0f, 0.0f, 2.0f * halfExtent.Z));
		backWall.SetSize(halfExtent.X * 2.0f, halfExtent.Y * 2.0f);
		
		backWall.SetTexture(Game.Content.Load<Texture2D>(GetCurrentLevel().Stage.BackgroundName));
		
		// Star spread is 1.2 times the mean of width and height, impact spread a quarter of their
		// sum, and burst spread twice the first flipper's scale, so a stage needs at least one
		// flipper.
		stars.SpreadY = 1.2f * (GetCurrentLevel().Stage.BoardWidth + GetCurrentLevel().Stage.BoardHeight) / 2.0f;
		impactSpread = (GetCurrentLevel().Stage.BoardWidth + GetCurrentLevel().Stage.BoardHeight) / 4;
		burstSpread = GetCurrentLevel().Stage.Flippers[0].scale * 2.0f;
		
		int nameIndex = 0;
		// The stage's comma-separated name list gives the side wall textures, reused in turn: with
		// two names, top and bottom get the first, left and right the second.
		string[] textureNames = GetCurrentLevel().Stage.MusicName.Split(new char[] { ',' });
		foreach (Billboard wall in new Billboard[] { topWall, leftWall, bottomWall, rightWall })
		{
			wall.SetTexture(Game.Content.Load<Texture2D>(textureNames[nameIndex].Trim()));
			if (++nameIndex >= textureNames.Length)
			{
				nameIndex = 0;
			}
		}
		
		// Clearing entry 0 makes DrawHud rebuild all five guides from the new wall positions.
		for (int index = 0; index < 4; index++)
		{
			guides[index] = null;
		}

		{
			// Scoreboard
			float boardSize = MathHelper.Clamp(halfExtent.Y / halfExtent.X * halfExtent.X / 1.75f, 0.75f, 7);
			
			// boardSize works out to half the height over 1.75, clamped to 0.75-7; a board 14 high
			// gives 4, so both texts are 4 by 2.9 and sit just outside the left and right walls
			// near the top.
			timerText.SetSize(boardSize, boardSize * 0.725f);
			timerText.SetPosition(new Vector3(-(halfExtent.X + boardSize / 2.2f), halfExtent.Y * 0.95f, -0.1875f));
			
			scoreText.SetSize(boardSize, boardSize * 0.725f);
			scoreText.SetPosition(new Vector3(halfExtent.X + boardSize / 2.0f, halfExtent.Y * 0.95f, -0.1875f));
			scoreText.Level = GetCurrentLevel().Stage;
			
			// The board renderer is made once, on the first applied level, and reused afterwards.
			if (board == null)
			{
				board = new BoardRenderer(Game);
			}
			board.SetLevel(GetCurrentLevel().Stage);
		}
	}
	
	public override void Update(GameTime gameTime)
	{
		if (Camera.Current != null)
		{
			Camera.Current.Update(gameTime);
		}
		
		// stars is null until LoadContent has run, and LoadContent also creates orbit and
		// particles.
		if (stars != null)
		{
			stars.Update(gameTime);
			orbit.Update(gameTime);
			particles.Update(gameTime);
		}
		
		if (transitionTime < transitionDuration)
		{
			transitionTime += gameTime.ElapsedGameTime;
		}
		// The swap waits for the fade midpoint, when the alpha computed below is zero.
		if (GetCurrentLevel() != pendingLevel && transitionTime >= transitionMidpoint)
		{
			ApplyPendingLevel();
		}
		
		// Text and sounds only change when the whole-second string differs, so each warning sound
		// plays once per second.
		if (GetCurrentLevel() != null && timerText.GetText() != GetTimeText())
		{
			timerText.SetText(GetTimeText());
			timerText.Redraw(false);
			
			if (!GetCurrentLevel().Stage.IsComplete())
			{
				// Single cues at 20 and 10 seconds, then a rising tick for each of the last six
				// seconds.
				if ((int) GetCurrentLevel().Stage.GetTimeLeft() == 20 || (int) GetCurrentLevel().Stage.GetTimeLeft() == 10)
				{
					GameHost.GetShotSound().Play(0.6f, 0f, -0.2f);
				}
				else if (GetCurrentLevel().Stage.GetTimeLeft() < 6f && GetCurrentLevel().Stage.GetTimeLeft() >= 0f)
				{
					// The closer the count gets to the player losing the race, the higher the pitch gets:
					GameHost.GetShotSound().Play(0.85f, 0.15f * (6.0f - GetCurrentLevel().Stage.GetTimeLeft()) / 6.0f, -0.2f);
				}
			}
		}
		
		scoreText.AnimateScore(gameTime);
		
		if (board != null)
		{
			board.UpdateTextures();
		}
		
		if (GetCurrentLevel() != null && IsStarted)
		{
			// Progress is the displayed score over the last threshold, capped at 1; it moves the
			// score marker from the bottom to the top of the board.
			float progress = System.Math.Min(1f, scoreText.GetDisplayValue() / GetCurrentLevel().Stage.ScoreThresholds[GetCurrentLevel().Stage.ScoreThresholds.Length - 1]);
			
			if (progress == 1.0f)
			{
				System.TimeSpan totalTime = gameTime.TotalGameTime;
				// pulse runs from 1 to 0 and back to 1 each second, so a maxed score marker throbs
				// between 1.25 and 1.45 times the timer's size.
				float pulse = System.Math.Abs((totalTime.Milliseconds - 500) / 500f);
				scoreText.SetSize(timerText.GetSize().X * (1.25f + pulse * 0.2f), timerText.GetSize().Y * (1.25f + pulse * 0.2f));
			}
			
			progress *= GetCurrentLevel().Stage.BoardHeight;
			scoreText.SetPosition(new Vector3(scoreText.GetPosition().X, progress - GetBoardCenter().Y, scoreText.GetPosition().Z));
			
			if (!GetCurrentLevel().Stage.IsComplete())
			{
				// The timer marker bounces with a 20 second period: at 55 s left the height is 1,
				// at 45 s it is 0, and at 57 s the shift gives 62, remainder 0.2, even tens, so
				// 0.8.
				float shifted = GetCurrentLevel().Stage.GetTimeLeft() + 5f;
				float height = shifted % 10 / 10;
				if ((int) (shifted / 10) % 2 == 0)
				{
					height = 1f - height;
				}
				height *= GetCurrentLevel().Stage.BoardHeight;
				timerText.SetPosition(new Vector3(timerText.GetPosition().X, height - GetBoardCenter().Y, timerText.GetPosition().Z));
			}
		}
		
		// Alpha falls from 1 to 0 over the first half of the fade and rises back to 1 over the
		// second; once the timer is capped it stays 1.
		float fade = (float) System.Math.Min(transitionTime.TotalSeconds / transitionDuration.TotalSeconds, 1f);
		float alpha = fade < 0.5f ? 1f - fade * 2f : fade * 2f - 1f;
		// topWall's alpha stands for all faded items, so they are only touched when it changes;
		// the board is skipped while no level exists, since it is created with the first one.
		if (topWall.GetAlpha() != alpha)
		{
			flash.SetAlpha(alpha);
			timerText.SetAlpha(alpha);
			backWall.SetAlpha(alpha);
			rightWall.SetAlpha(alpha);
			leftWall.SetAlpha(alpha);
			bottomWall.SetAlpha(alpha);
			topWall.SetAlpha(alpha);
			
			if (GetCurrentLevel() != null)
			{
				board.SetAlpha(alpha);
			}
		}
		
		base.Update(gameTime);
	}
	
	public override void Draw(GameTime gameTime)
	{
		if (currentLevel == null)
		{
			return;
		}
		
		projection = Camera.Current.Projection;
		if (GameHost.IsFirstEye())
			this.DrawScene(true, gameTime);
		else
			this.DrawScene(false, gameTime);
	}
	
	private void DrawScene(bool debug, GameTime gameTime)
	{
		Camera.Current.GetView(debug, out view);
		Vector3 cameraPosition = Camera.Current.GetPosition();

		// The far plane is depth 1: XNA clamped float.MaxValue to it, OpenGL under MonoGame does not.
		Game.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);
		
		// The opaque pass goes first so board, balls and particles write depth before the blended
		// layers are tested against it.
		Game.GraphicsDevice.BlendState = BlendState.Opaque;
		Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

		DrawBoard(true);
		DrawPieces();

		particles.Draw();
		// Blended layers test against depth without writing it.
		Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
		Game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

		orbit.DrawParticles(ref cameraPosition, ref view, ref projection, float.MinValue, float.MaxValue);
		DrawWalls();

		Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
		DrawBoard(false);
		
		Game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
		// Stars from depth -0.25 to 100 are drawn before the HUD and those from -100 to -0.25
		// after it.
		stars.DrawParticles(ref cameraPosition, ref view, ref projection, -0.25f, 100f);
		if (IsStarted)
		{
			DrawHud(debug, gameTime);
		}
		stars.DrawParticles(ref cameraPosition, ref view, ref projection, -100f, -0.25f);
	}
	
	private void DrawPieces()
	{
		float alpha;
		bool done = false;
		// Balls are drawn grouped by team 0, 1, 2; a pass in which every ball has that team ends
		// the loop early, and other team values are not drawn.
		for (Expression team = 0; (int) team <= 2 && !done; team = (Expression) ((int) team + 1))
		{
			done = true;
			foreach (Piece piece in GetCurrentLevel().Stage.Balls)
			{
				if (piece.Team != team)
				{
					done = false;
				}
				else
				{
					// A ball lying wholly beyond z = -0.25 is drawn at 0.4 alpha.
					alpha = piece.Position.Z + piece.Size < -0.25f ? 0.4f : 1f;
					GameHost.ApplyModelStyle(GetPieceModel(), false, alpha, TeamTextures[piece.Team], Vector3.Zero);
					GetPieceModel().Draw(Matrix.CreateScale(piece.Size) * Matrix.CreateTranslation(piece.Position - GetBoardCenter()), view, projection);
				}
			}
		}
	}
	
	private void DrawHud(bool debug, GameTime gameTime)
	{
		if (guides[0] == null)
		{
			CreateGuides();
		}
		DrawBallQueue(gameTime);
		DrawFlashes();
		timerText.Draw(ref view, ref projection);
		scoreText.Draw(ref view, ref projection);
	}
	
	private void DrawWalls()
	{
		backWall.Draw(ref view, ref projection);
		topWall.Draw(ref view, ref projection);
		bottomWall.Draw(ref view, ref projection);
		leftWall.Draw(ref view, ref projection);
		rightWall.Draw(ref view, ref projection);
		// Guides appear only after the fade has finished, and only for balls whose near edge is at
		// z 0 or more.
		if (GetCurrentLevel().Stage.Balls.Count > 0 && transitionTime >= transitionDuration)
		{
			Vector3 center = GetBoardCenter();
			
			foreach (Piece piece in GetCurrentLevel().Stage.Balls)
			{
				if (piece.Position.Z + piece.Size >= 0f)
				{
					for (int index = 0; index < 5; index++)
					{
						// Top and bottom guides follow the ball in x and z, left and right in y
						// and z, the back guide in x and y; the remaining axis keeps the wall's
						// position.
						guides[index].SetPosition(new Vector3
						(
							(index < 2 || index == 4) ? piece.Position.X - center.X : guides[index].GetPosition().X,
							(index < 2 && index != 4) ? guides[index].GetPosition().Y : piece.Position.Y - center.Y,
							index == 4 ? guides[index].GetPosition().Z : piece.Position.Z
						));

						if (index < 4)
						{
							// Opacity tracks how close the ball is to the guide's wall: y over
							// height, x over width, or z over depth, flipped below for bottom and
							// left.
							guides[index].SetAlpha(MathHelper.Clamp(index >= 2 ? piece.Position.X / GetCurrentLevel().Stage.BoardWidth : piece.Position.Y / GetCurrentLevel().Stage.BoardHeight, 0f, 1f));
						}
						else
						{
							guides[index].SetAlpha(MathHelper.Clamp(piece.Position.Z / GetCurrentLevel().Stage.BoardDepth, 0f, 1f));
						}

						if (index == 1 || index == 2)
						{
							guides[index].SetAlpha(1f - guides[index].GetAlpha());
						}

						// Values under the threshold hide the guide and the rest is stretched to
						// 0-1; e.g. a top guide at 0.625 gives (0.625-0.25)/0.75 = 0.5.
						float threshold = index < 4 ? 0.25f : 0.4f;
						guides[index].SetAlpha(guides[index].GetAlpha() < threshold ? 0 : 1f / (1f - threshold) * (guides[index].GetAlpha() - threshold));
						guides[index].Draw(ref view, ref projection);
					}
				}
			}
		}
	}
	
	private void DrawBoard(bool opaque)
	{
		board.ApplyWorld(opaque, IsStarted, ref view, ref projection);
	}
	
	private void DrawCell(Grid grid, int x, int y, bool front, bool back)
	{
		if (grid.Cells[x, y] == Cell.Empty)
		{
			return;
		}
		cube.SetTexture(GetCellTexture(grid, x, y));
		cube.SetCenter(new Vector3(x, y, grid.Depth) - GetBoardCenter());
		
		// The face mask depends on whether play has started and, before that, whether this is the
		// first level.
		byte faces = (IsStarted ? (byte) 15 : (currentLevel == ScoreEntry.GetFirst() ? (byte) 10 : (byte) 4));
		cube.DrawFaces(ref view, ref projection, front, back, faces);
	}
	
	private void DrawFlashes()
	{
		List<Selector> selectors = GetCurrentLevel().Stage.Flippers;
		
		{
			// Render flash in BEHIND cannon:
			int layer = 0;
			// Selectors are drawn grouped by target 0, 1, 2, lower targets first; selectors with
			// any other target are skipped.
			for (; layer < 3; layer++)
			{
				for (int index = 0; index < selectors.Count; index++)
				{
					int target;
					if ((target = (int) selectors[index].target) == layer)
					{
						Selector selector = selectors[index];
						
						flash.SetTexture(Icons[target + (selector.isRightSide ? 0 : 3)]);
						flash.SetPosition(new Vector3(selector.offset.X, selector.offset.Y, -0.25f) - GetBoardCenter());
						
						flash.SetSize(selector.scale * 2.0f, selector.scale * 2.0f);
						flash.Draw(ref view, ref projection);
					}
				}
			}
		}
	}
	
	private void DrawBallQueue(GameTime gameTime)
	{
		float alpha = 0.71f;
		// The queue starts near the left edge at y 0.95 and steps down 2.01 ball sizes per ball,
		// so neighbouring balls do not touch.
		Vector3 position = new Vector3(0.25f - GetBoardCenter().X, 0.95f, 0.25f);
		
		float size = 0.245f;
		Matrix transform = Matrix.CreateScale(size) * Matrix.CreateRotationX(MathHelper.PiOver2);
		
		for (int index = 0; index < GetCurrentLevel().Stage.GetBallsRemaining(); index++)
		{
			Expression team = GetCurrentLevel().Stage.GetBall(index);
			
			foreach (ModelMesh mesh in GetPieceModel().Meshes)
			{
				// The model is shared, so its effects are given each queued ball's team texture
				// and alpha right before that ball is drawn.
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.Texture = TeamTextures[team];
					effect.Alpha = alpha;
				}
			}
			
			{
				// Balls whose index mod 4 equals the current second mod 4 bob: z dips from 0.1 to
				// -0.15 at mid-second and back.
				int slot = index % 4;
				
				if (gameTime.TotalGameTime.Seconds % 4 == slot)
				{
					position.Z = 0.1f + -0.25f * (1f - System.Math.Abs(gameTime.TotalGameTime.Milliseconds - 500) / 500f);
				}
				else
				{
					position.Z = 0.1f;
				}
				
				GetPieceModel().Draw(transform * Matrix.CreateTranslation(position), view, projection);
				position.Y -= size * 2.01f;
			}
		}
	}
	
	private Texture2D GetCellTexture(Grid grid, int x, int y)
	{
		string name = null;
		// Cell values above 5 first look in table 0; otherwise, or when that gives null, the
		// owner's table names the texture.
		if ((int) grid.Cells[x, y] > 5)
		{
			name = PinballTable.LocalizedNames[0][grid.Cells[x, y]];
		}
		if (name == null)
		{
			name = PinballTable.LocalizedNames[(int) grid.Owner][grid.Cells[x, y]];
		}
		if (!textureCache.ContainsKey(name))
		{
			textureCache.Add(name, Game.Content.Load<Texture2D>(name));
		}
		return textureCache[name];
	}
	
	private string GetTimeText()
	{
		// Time left is truncated to whole seconds and formatted m:ss, e.g. 75 gives 1:15 and 9
		// gives 0:09.
		int seconds = (int) GetCurrentLevel().Stage.GetTimeLeft();
		if (!timeTexts.ContainsKey(seconds))
		{
			timeTexts.Add(seconds, seconds / 60 + ":"
				+ (seconds % 60 < 10 ? "0" : string.Empty) + seconds % 60);
		}
		return timeTexts[seconds];
	}
	
	/// <summary>
	/// Shows the given level, or the first one for null.
	/// </summary>
	internal void Start(ScoreEntry entry)
	{
		ChangeLevel(entry);
	}

	/// <summary>
	/// Makes the five guides that follow the ball, one on each wall (top, bottom, left, right,
	/// back), facing like their wall and drawn with the star texture.
	/// </summary>
	private void CreateGuides()
	{
		Billboard[] walls = new Billboard[] { topWall, bottomWall, leftWall, rightWall, backWall };
		for (int index = 0; index < 5; index++)
		{
			// Guides copy the wall positions at creation time, which is why they are rebuilt after
			// each level change.
			guides[index] = new Billboard(walls[index].GetPosition(), 0.5f, 0.5f, walls[index].GetNormal(), false, true);
			guides[index].SetTexture(stars.GetTexture());
		}
	}
}
