#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
#endregion

/// <summary>
/// The screen shown when a level ends: medals, score, and the choice
/// to go on to the next level, retry or leave.
/// </summary>
internal sealed class ResultsScreen : TransitionScreen
{
	/// <summary>
	/// Whether every layer of the level was cleared.
	/// </summary>
	private readonly bool levelCleared;
	/// <summary>
	/// Whether the player beat the stored best score.
	/// </summary>
	private readonly bool newBest;
	/// <summary>
	/// The entry of the level that was played.
	/// </summary>
	private readonly ScoreEntry entry;
	/// <summary>
	/// The score reached.
	/// </summary>
	private readonly int score;
	/// <summary>
	/// Whether the save data still has to be written.
	/// </summary>
	private bool savePending;
	/// <summary>
	/// The view matrix used to draw.
	/// </summary>
	private Matrix resultsView;
	/// <summary>
	/// The title text.
	/// </summary>
	private static TextBillboard titleDrawer;
	/// <summary>
	/// The score text.
	/// </summary>
	private static TextBillboard resultsDrawer;
	/// <summary>
	/// The label next to the score.
	/// </summary>
	private static TextBillboard resultsTextDrawer;
	/// <summary>
	/// The badge shown for a new best score.
	/// </summary>
	private static Billboard newBestBadge;
	/// <summary>
	/// The second player, passed on to the next game.
	/// </summary>
	private readonly PlayerIndex? secondPlayer = null;
	/// <summary>
	/// How far the transition must go before each medal sounds.
	/// </summary>
	private readonly float[] medalTimes = new float[] { 0.3f, 0.45f, 0.6f, 0.75f };
	/// <summary>
	/// Whether the overlay still has to be refreshed.
	/// </summary>
	private bool unlockCheckPending = true;

	/// <summary>
	/// Constructs a new ResultsScreen.
	/// </summary>
	/// <param name="entry">The entry of the level that was played.</param>
	/// <param name="playerIdx">The index of the player.</param>
	/// <param name="controllingIdx">The second player.</param>
	/// <param name="context">Used to load the shared assets.</param>
	public ResultsScreen(ScoreEntry entry, PlayerIndex playerIdx, PlayerIndex? controllingIdx, GameContext context)
	{
		// The billboards and sounds are static, so they are loaded only by the first instance and
		// shared after that.
		if (titleDrawer == null)
		{
			this.LoadAssets(context);
		}
		if (!BonusUnlocked)
		{
			// Once set to true this flag is never set back to false in this class.
			BonusUnlocked = ScoreEntry.CountCompleted(ButtonCode.A) + ScoreEntry.CountCompleted(ButtonCode.B) >= 40;
		}

		this.entry = entry;
		this.score = this.entry.Stage.GetScore();
		// The level counts as cleared only if every target reports cleared; an empty Targets list
		// counts as cleared.
		this.levelCleared = true;
		for (int i = 0; i < this.entry.Stage.Targets.Count; i++)
		{
			if (!this.entry.Stage.Targets[i].IsCleared())
			{
				this.levelCleared = false;
			}
		}

		// Menu order matters: OnItemConfirm matches on the item text, and Draw2 reads item 0, so
		// at least the exit item must always be present.
		if (this.levelCleared)
		{
			this.GetMenuEntries().Add(new MenuItem(nextLevelMsg));
		}
		if (!this.levelCleared || BonusUnlocked)
		{
			this.GetMenuEntries().Add(new MenuItem(retryMsg));
		}
		this.GetMenuEntries().Add(new MenuItem(exitMsg));
		// A cleared level gets 2.7 seconds of transition so the medal timings, which are fractions
		// of that transition, have time to play.
		this.SetTransitionOnTime(TimeSpan.FromSeconds(this.levelCleared ? 2.7 : 1d));

		if (this.levelCleared)
		{
			// Only kind A scores are uploaded, and only for a signed-in player who is allowed
			// online.
			if (entry.Kind == ButtonCode.A && Gamer.SignedInGamers[playerIdx] != null && GameHost.CanPlayOnline(Gamer.SignedInGamers[playerIdx]))
			{
				SaveSlotScreen.GetCurrentSave().StoreEntry(entry.Rank, new PresenceInfo(Gamer.SignedInGamers[playerIdx].Gamertag, this.entry.Stage.GetScore()), SaveSlotScreen.GetSession());
				// The save is written later in Update, once the transition has gone far enough,
				// not here.
				this.savePending = true;
			}
			// The best score is replaced only if strictly beaten, so a tie leaves newBest false
			// and keeps the stored name.
			if (this.entry.GetScore() < this.entry.Stage.GetScore())
			{
				this.newBest = true;
				this.entry.Update(this.entry.Stage.GetScore(), GetGamertag(playerIdx));
				ScoreEntry.Save(entry.Kind);
			}
			GameHost.presenceMode = (GamerPresenceMode)26;
			GameHost.presenceValue = this.score;
			GameHost.ApplyModelStyle(GameHost.GetPlayerModel(), false, 1f, null, Vector3.Zero);
		}
		else
		{
			GameHost.presenceMode = (GamerPresenceMode)49;
			GameHost.GetPickupSound().Play();
		}

		// The texts start at their fully off-screen positions, the same as Update gives with
		// howFar equal to 1.
		this.secondPlayer = controllingIdx;
		titleDrawer.SetPosition(gameplayscreenResultsUpMiddle + Vector3.UnitY * 80f);
		newBestBadge.SetPosition(newBestBadgePosition + Vector3.UnitX * -100f);
		resultsTextDrawer.SetPosition(labelPosition + Vector3.UnitX * 100f);
		resultsDrawer.SetPosition(gameplayscreenResultsRightMiddle + Vector3.One * 53f);
	}

	/// <summary>
	/// Menu text for going on to the next level.
	/// </summary>
	private static readonly string nextLevelMsg = StringTable.Get(286209039);
	/// <summary>
	/// Menu text for playing the level again.
	/// </summary>
	private static readonly string retryMsg = StringTable.Get(286209054);
	/// <summary>
	/// Menu text for leaving.
	/// </summary>
	private static readonly string exitMsg = StringTable.Get(286209523);
	/// <summary>
	/// The sound that even medals make.
	/// </summary>
	private static SoundEffectInstance evenMedalSound = null;
	/// <summary>
	/// The sound that odd medals make.
	/// </summary>
	private static SoundEffectInstance oddMedalSound = null;

	/// <summary>
	/// Whether the bonus option (retrying cleared levels) is available.
	/// </summary>
	public static bool BonusUnlocked = false;
	/// <summary>
	/// Where the camera looks.
	/// </summary>
	private static readonly Vector3 challengingDisplayPos = new Vector3(-0.2f, 0.95f,
		-15.5f);
	/// <summary>
	/// Second vector handed to the camera with its target.
	/// </summary>
	private static readonly Vector3 challengingDisplayOffset = Vector3.One - Vector3.UnitX;
	/// <summary>
	/// Matrix to use to get to the correct position.
	/// </summary>
	private static readonly Matrix resultsBoardMatrix = Matrix.CreateScale(2.8f)
		* Matrix.CreateRotationY(-0.05f) * Matrix.CreateRotationX(0.065f);
	/// <summary>
	/// Where the medals fly in from.
	/// </summary>
	private static readonly Vector3 gameplayscreenMedalsOffsetBottomLeft = new Vector3(-6f, -22f,
		500f);
	/// <summary>
	/// Where to draw each of the medals.
	/// </summary>
	private static readonly Vector3 gameplayscreenResultsLeftMiddle = new Vector3(6f, -2.6f,
		-8.2f);
	/// <summary>
	/// Where the label is drawn.
	/// </summary>
	private static readonly Vector3 labelPosition = new Vector3(10.1f, 1.9f,
		3f);
	/// <summary>
	/// Where the score shows up.
	/// </summary>
	private static readonly Vector3 gameplayscreenResultsRightMiddle = new Vector3(8.8f, -0.2f,
		-2.5f);
	/// <summary>
	/// Where the title shows up.
	/// </summary>
	private static readonly Vector3 gameplayscreenResultsUpMiddle = new Vector3(0f, 9.5f,
		20f);
	/// <summary>
	/// Where the new-best badge is displayed at.
	/// </summary>
	private static readonly Vector3 newBestBadgePosition = new Vector3(-10.8f, 1f,
		7f);

	/// <summary>
	/// Overrides the regular Update method with our specific flavor.
	/// </summary>
	/// <param name="gameTime">GameTime</param>
	/// <param name="otherScreenHasFocus">Whether another screen has the focus.</param>
	/// <param name="coveredByOtherScreen">Whether another screen covers this one.</param>
	public override void Update(GameTime gameTime, bool
		otherScreenHasFocus, bool coveredByOtherScreen)
	{
		if (this.levelCleared && this.GetScreenState() == ScreenState.TransitionOn)
		{
			for (int a = 0; a < 4; a++)
			{
				// The transition position runs from 1 down to 0 while coming on, so 1 minus it
				// grows; each medal plays once that passes its time.
				if (1f - this.GetTransitionPosition() > this.medalTimes[a])
				{
					// Play a medal if we haven't yet.
					if (a == 0 || this.score >= this.entry.Stage.ScoreThresholds[a - 1])
					{
						// Setting the time to 1.0 means the test above can never pass again, so
						// each medal plays only once per screen.
						this.medalTimes[a] = 1.0f;
						// play different sounds for even and odd medals.
						SoundEffectInstance instance = (a % 2 == 0) ? evenMedalSound : oddMedalSound;
						// Medals 0 to 3 get a volume of 0.55, 0.60, 0.65, 0.70 and a pitch of 0,
						// 1/7, 2/7, 3/7.
						instance.Volume = 0.55f + a / 20f;
						instance.Pitch = a / 7f;
						instance.Play();
						// make controllers rumble.
						Bootstrapper.Rumble(this.GetControllingPlayer().Value, 0.3f + 0.3f * a / 3f,
							0.35f + 0.3f * a / 3f);
					}
				}
			}
		}

		// the title, score and label texts all move together.
		if (this.GetTransitionPosition() > 0f)
		{
			// While a cleared level comes on, texts move only once the position drops below 0.6,
			// after the medals; otherwise the distance is 2p², so at p 0.5 it is 0.5.
			float howFar = (this.GetScreenState() == ScreenState.TransitionOn && this.levelCleared) ?
				Math.Max(0f, this.GetTransitionPosition() - 0.6f) : this.GetTransitionPosition() * this.GetTransitionPosition() * 2f;
			titleDrawer.SetPosition(gameplayscreenResultsUpMiddle + Vector3.UnitY * howFar * 80f);
			newBestBadge.SetPosition(newBestBadgePosition + Vector3.UnitX * howFar * -100f);
			resultsTextDrawer.SetPosition(labelPosition + Vector3.UnitX * howFar * 100f);
			resultsDrawer.SetPosition(gameplayscreenResultsRightMiddle + Vector3.One * howFar * 53f);
		}

		// The deferred save runs once the transition is below 0.64, and the flag makes it run only
		// once.
		if (this.savePending && this.GetTransitionPosition() < 0.64f)
		{
			SaveSlotScreen.SaveToStorage();
			this.savePending = false;
		}

		if (!otherScreenHasFocus && !this.IsExiting())
		{
			Camera.Current.LookAt(challengingDisplayPos + Vector3.UnitZ * -10f, challengingDisplayOffset);
			string title = this.levelCleared ? StringTable.Get(286209497)
				: StringTable.Get(286209476);
			if (titleDrawer != null && titleDrawer.GetText() != title)
			{
				titleDrawer.SetText(title);
				titleDrawer.Redraw(false);
			}
			if (resultsDrawer != null)
			{
				if (resultsDrawer.GetText() != this.score.ToString())
				{
					resultsDrawer.SetText(this.score.ToString());
					resultsDrawer.Redraw(false);
					// The label is filled in only the first time the score text is set, as
					// LoadAssets left it empty.
					if (resultsTextDrawer.GetText() == string.Empty)
					{
						resultsTextDrawer.SetText(StringTable.Get(286209455));
						resultsTextDrawer.Redraw(false);
					}
				}
			}
			// The unlock check runs only once per screen.
			if (this.levelCleared && this.unlockCheckPending)
			{
				this.unlockCheckPending = false;
				GameHost.GetOverlay().IsLevelAvailable(GameHost.GetOverlay().GetCurrentEntry(), true);
			}
		}

		// Wobble the new-best badge.
		if (this.levelCleared)
		{
			TimeSpan totalTime = gameTime.TotalGameTime;
			float angle = totalTime.Milliseconds / 1000f;
			// On even seconds the value goes from -1 to 0, on odd seconds from 0 to 1, so the
			// angle sweeps from -π to π over two seconds.
			if (gameTime.TotalGameTime.Seconds % 2 == 0)
			{
				angle = -1.0f * (1.0f - angle);
			}
			angle *= MathHelper.Pi;
			newBestBadge.SetNormal(
				new Vector3(1.25f + (float)Math.Cos(angle), (float)Math.Sin(angle), -2.5f));
		}

		// The base update runs after the positions are set, and LayoutItems after it, so the
		// layout uses this frame's transition.
		base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		this.LayoutItems();
	}

	/// <summary>
	/// Draws the menu, the medals and the texts.
	/// </summary>
	/// <param name="gameTime">Temporal info.</param>
	public override void Draw2(GameTime gameTime)
	{
		int num;
		// Every unselected item is drawn first, then the selected one last, so it ends up on top.
		for (num = 0; num < this.GetMenuEntries().Count; num++)
		{
			if (num != this.GetSelectedIndex())
			{
				this.GetMenuEntries()[num].Draw(this, num == this.GetSelectedIndex(), gameTime);
			}
		}
		if (this.GetMenuEntries().Count > 0)
		{
			this.GetMenuEntries()[this.GetSelectedIndex()].Draw(this, true, gameTime);
		}

		Camera.Current.GetView(GameHost.IsFirstEye(), out this.resultsView);
		Matrix matrix = Camera.Current.Projection;
		// A missing font means the items were never styled; that runs once, and it shrinks each
		// item by 0.75 only that one time.
		if ((this.GetMenuEntries()[0] as MenuItem).Font == null)
		{
			foreach (MenuItem menu in this.GetMenuEntries())
			{
				menu.SetSize(menu.GetSize() * 0.75f);
				menu.Font = this.GetScreenManager().GetFont();
				menu.SetTextColor(Color.Black * 0.8f);
			}
			GameHost.ApplyModelStyle(GameHost.GetPlayerModel(), false, 1f, null, Vector3.Zero);
		}

		// Depth testing is turned off, so what is drawn later covers what was drawn earlier.
		this.GetScreenManager().GraphicsDevice.DepthStencilState = DepthStencilState.None;
		if (this.levelCleared)
		{
			float num2 = 0f;
			// for each medal earned.
			for (num = 0; num < 4; num++)
			{
				// Stops at the first medal not earned, matching the rule used in Update.
				if (num > 0 && this.score < this.entry.Stage.ScoreThresholds[num - 1])
				{
					break;
				}
				if (this.GetScreenState() == ScreenState.TransitionOn)
				{
					// Higher medals arrive sooner: medal 3 starts moving below a position of 0.2,
					// medal 0 below 0.6, and the offset grows with the square.
					num2 = Math.Max(this.GetTransitionPosition() - 0.2f - 0.4f * (3 - num) / 3f, 0f);
					GameHost.GetPlayerModel().Draw(resultsBoardMatrix *
						Matrix.CreateTranslation(gameplayscreenResultsLeftMiddle
						- Vector3.UnitX * num * 4f + gameplayscreenMedalsOffsetBottomLeft * num2 * num2), this.resultsView, matrix);
				}
				else
				{
					GameHost.GetPlayerModel().Draw(resultsBoardMatrix *
						Matrix.CreateTranslation(gameplayscreenResultsLeftMiddle - Vector3.UnitX * num * 4f
						+ Vector3.UnitY * this.GetTransitionPosition() * 300f), this.resultsView, matrix);
				}
			}

			// Draw the score, its label, and the badge for a new best.
			resultsDrawer.Draw(ref this.resultsView, ref matrix);
			resultsTextDrawer.Draw(ref this.resultsView, ref matrix);
			if (this.newBest)
			{
				newBestBadge.Draw(ref this.resultsView, ref matrix);
			}
		}

		titleDrawer.Draw(ref this.resultsView, ref matrix, this.GetScreenManager().GraphicsDevice);
	}

	/// <summary>
	/// Positions and scales the menu items.
	/// </summary>
	protected override void LayoutItems()
	{
		float y = 2.35f;
		// Items move in over the first quarter of the transition; with p of 0.1, the offset is
		// 0.16 times 0.16 times 22, about 0.56.
		float slide = Math.Min(1f, this.GetTransitionPosition() * 4f);
		float x = slide * slide * 22f;
		foreach (MenuItem item in this.GetMenuEntries())
		{
			item.SetPosition(new Vector2(x, y));
			item.SetDepth(-(3.3f + item.GetSelectionFade() * 4.1f + item.GetSelectionFade() * this.GetPulse() * 2.2f));
			y -= item.GetSize().Y * (1f + 0.4f / this.GetMenuEntries().Count);
			// The sign flips on each item, so items slide in from alternating sides.
			x = -x;
		}
	}

	/// <summary>
	/// What to do when a menu item is chosen.
	/// </summary>
	/// <param name="menuItemNum">Which menu item we just chose.</param>
	/// <param name="who">Which player chose the item.</param>
	protected override void OnItemConfirm(int menuItemNum, PlayerIndex who)
	{
		GameplayScreen nextScreen = null;
		string result = this.GetMenuEntries()[menuItemNum].GetText();
		if (result == nextLevelMsg)
		{
			int idx = this.entry.Rank;
			ScoreEntry[] thisScreenType = ScoreEntry.AllSlots[(int)this.entry.Kind];
			do
			{
				// Skips levels that are locked, or, in trial mode, not unlocked.
				idx++;
			} while (idx < thisScreenType.Length
				&& (!GameHost.GetOverlay().IsLevelAvailable(thisScreenType[idx], false)
				|| (Guide.IsTrialMode && !thisScreenType[idx].IsUnlocked())));
			// If no later level can be played, no screen is made and the exit path is taken.
			if (idx < thisScreenType.Length && GameHost.GetOverlay().IsLevelAvailable(thisScreenType[idx], true)
				&& (!Guide.IsTrialMode || thisScreenType[idx].IsUnlocked()))
			{
				nextScreen = new GameplayScreen(thisScreenType[idx]);
			}
		}
		else if (result == retryMsg)
		{
			nextScreen = new GameplayScreen(this.entry);
		}

		if (nextScreen != null)
		{
			nextScreen.secondPlayer = this.secondPlayer;
			this.GetScreenManager().AddScreen(nextScreen, new PlayerIndex?(who));
		}
		else
		{
			GameHost.GetCoinSound().Play();
		}

		// The screen always exits, whether or not a new screen was added.
		this.ExitScreen();
		base.OnItemConfirm(menuItemNum, who);
	}

	/// <summary>
	/// Gets the gamertag of a player, or a default name.
	/// </summary>
	/// <param name="player">The player.</param>
	/// <returns>The name to show.</returns>
	public static string GetGamertag(PlayerIndex player)
	{
		string fallback = StringTable.Get(286209466);
		string name = fallback;
		if (GameHost.IsConnected() && Gamer.SignedInGamers[player] != null)
		{
			name = Gamer.SignedInGamers[player].Gamertag;
		}
		return name;
	}

	/// <summary>
	/// Loads the fonts, texts, badge and sounds shared by every instance of this screen.
	/// </summary>
	/// <param name="context">Used to load content.</param>
	private void LoadAssets(GameContext context)
	{
		SpriteFont titleFont = context.Game.Content.Load<SpriteFont>(StringTable.Get(286211744));
		SpriteFont scoreFont = context.Game.Content.Load<SpriteFont>(StringTable.Get(286211513));
		Vector3 tilt = Vector3.UnitY * 0.1f;
		titleDrawer = new TextBillboard(context.GraphicsDevice, titleFont, titleFont.MeasureString(StringTable.Get(286209497)), gameplayscreenResultsUpMiddle, 40f, 9f, Vector3.Normalize(new Vector3(0.05f, -0.2f, -1.1f)), false, true);
		resultsTextDrawer = new TextBillboard(context.GraphicsDevice, titleFont, titleFont.MeasureString(StringTable.Get(286209455)), labelPosition, 7f, 2.3f, -Vector3.UnitZ - tilt, false, true);
		resultsTextDrawer.SetText(string.Empty);
		resultsDrawer = new TextBillboard(context.GraphicsDevice, scoreFont, scoreFont.MeasureString(StringTable.Get(286209414)) * 0.8f, gameplayscreenResultsRightMiddle, 4f, 2.4f, -Vector3.UnitZ + tilt, false, true);
		newBestBadge = new Billboard(newBestBadgePosition, 8f, 8f, new Vector3(0.1f, 0f, -1f), false, true);
		newBestBadge.SetTexture(context.Game.Content.Load<Texture2D>(StringTable.Get(286209427)));
		evenMedalSound = GameHost.GetExplodeSound().CreateInstance();
		oddMedalSound = GameHost.GetExplodeSound().CreateInstance();
	}
}
