/*
 * A full-screen menu component that lists TextureSet items in a scrolling column, lets a player
 * move a selection, open a detail page and page through an item's screenshots. Each Update reads
 * input once, moves the page state from Main to Detail to Screenshots and back towards Closed,
 * then eases the scroll position and every item's height towards targets derived from that state.
 * Draw only renders what Update left in those fields. Setting the page to Closed is a request: the
 * next Update removes the component from the game, hides it and resets it to Main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

/// <summary>
/// Layout and colour settings are public fields that Update and Draw read on every frame, so
/// changes show at once, except the gradient colours, which are baked into a texture by
/// EnsureGradientTexture.
/// </summary>
public sealed class CarouselMenu : DrawableGameComponent
{
	//fields
	private EventHandler selectionHandler;

	//data
	public readonly TextureSet[] Items;
	/// <summary>
	/// Passed unchanged to every InputState query; the player index those queries report is
	/// discarded.
	/// </summary>
	public readonly PlayerIndex? ControllingPlayer; //null means any, as long as its not enforced

	public readonly SpriteFont Font;
	/// <summary>
	/// Layout uses this size rather than the viewport, except for the screenshot counter's
	/// horizontal centre.
	/// </summary>
	public Point ScreenSize = new Point(1280, 720);
	public Color ItemTextColor = Color.Black; //Text
	public Color BackgroundColor = Color.Black; //Background
	public Color FrameColor = Color.Black;
	public Color GradientTopColor = Color.Gray; //Element gradient top
	public Color GradientBottomColor = Color.DarkGray; //Element gradient bottom
	public Color DetailBorderColor = Color.LightGray; //Element frame
	public Color MarkerColor = Color.Yellow; //Selection cursor
	public Color MarkerBorderColor = Color.Orange; //Selection cursor frame
	public Color TextColor = Color.Lerp(Color.White, Color.Black, 0.05f); //Gallery counter text
	public Color TextShadowColor = Color.Lerp(Color.White, Color.Black, 0.95f); //Gallery counter shadow
	public int BannerHeight = 160; //Title height
	public int ItemCollapsedHeight = 120; //Element height
	public int ItemExpandedHeight = 180; //Element expanded height
	public int ItemSpacing = 2; //Element separation
	public int Padding = 3; //Frame width
	public int MarkerSize = 25; //Selection cursor size
	public int ScreenshotLabelY = 640; //Gallery counter y position
	public float TitleScale = 1.9f; //Text scaling
	public float DescriptionScale = 1.4f; //Detail text scaling
	public float CounterScale = 0.75f; //Gallery counter text scaling
	public TextExtensions.TextOptions ItemTint = new TextExtensions.TextOptions(); //Item text
	public TextExtensions.TextOptions DetailTint = new TextExtensions.TextOptions(); //Description text

	public readonly Texture2D HeaderImage; //Title image (optional); should be 1280x160
	/// <summary>
	/// Current animated height in pixels of each item; Update eases each towards a target, and the
	/// draw methods read it.
	/// </summary>
	private readonly float[] itemHeights; //expansions of each element

	//graphics
	private SpriteBatch spriteBatch;
	private Texture2D whiteTexture; //White texture for color masking and image scaling
	private Texture2D gradientTexture; //Frame texture

	//state
	private ScreenState screen; //current menu page
	/// <summary>
	/// Index into Items; up and down wrap it, so it stays within 0 to Items.Length - 1.
	/// </summary>
	private int selectedIndex; //focused element
	/// <summary>
	/// The first Update after construction or after a close only refreshes input and skips handling
	/// and animation.
	/// </summary>
	private bool firstUpdate = true; //initial update
	/// <summary>
	/// Eased towards scrollTarget at two thirds of ScreenSize.Y per second.
	/// </summary>
	private Vector2 scrollPosition = Vector2.Zero;
	private Vector2 scrollTarget = Vector2.Zero;
	private InputState input = new InputState();
	/// <summary>
	/// -1 when the selected item has no screenshot; set again whenever the Detail page opens.
	/// </summary>
	private int screenshotIndex = -1; //screenshot index
	private static readonly TimeSpan ScreenshotInterval = TimeSpan.FromMilliseconds(2500);
	/// <summary>
	/// Counts down on every Update, on any page; when it drops below zero, AdvanceScreenshot steps
	/// forward and resets it.
	/// </summary>
	private TimeSpan screenshotTimer = ScreenshotInterval; //screenshot cycle timer
	private TimeSpan screenshotActionTimer = TimeSpan.FromMilliseconds(150); //screenshot action timer

	/// <summary>
	/// Calls LoadContent directly so the sprite batch and textures exist before the component is
	/// added; the guard in LoadContent stops the framework's later call from recreating them.
	/// Game.GraphicsDevice must therefore exist already.
	/// </summary>
	public CarouselMenu(Game game, PlayerIndex? controllingPlayer, TextureSet[] items, SpriteFont font, Texture2D headerImage)
		: base(game)
	{
		ControllingPlayer = controllingPlayer;
		Items = items;
		Font = font;

		HeaderImage = headerImage;
		LoadContent();

		itemHeights = new float[Items.Length];
		for(int i = 0; i < itemHeights.Length; i++)
		{
			itemHeights[i] = ItemCollapsedHeight;
		}

		ItemTint.FixedDimensions = true;
		DetailTint.FixedDimensions = true;
		DetailTint.SpriteScale = 0.9f;
		// Primes the input state so the first real Update has a previous frame to compare with.
		input.Update();
	}


	/// <summary>
	/// Lock-free add: combines the handler with a snapshot of the field, and CompareExchange stores
	/// the result only if the field still holds that snapshot; otherwise it retries with the newer
	/// value.
	/// </summary>
	public void AddSelectionHandler(EventHandler handler)
	{
		EventHandler current = selectionHandler;
		EventHandler previous;
		do
		{
			previous = current;
			EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectionHandler, combined, previous);
		} while (current != previous);
	}

	/// <summary>
	/// Same retry loop as AddSelectionHandler; Delegate.Remove drops the last matching entry, and
	/// an absent handler leaves the list unchanged.
	/// </summary>
	public void RemoveSelectionHandler(EventHandler handler)
	{
		EventHandler current = selectionHandler;
		EventHandler previous;
		do
		{
			previous = current;
			EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
			current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref selectionHandler, remaining, previous);
		} while (current != previous);
	}

	/// <summary>
	/// Item text color.
	/// </summary>
	public Color GetItemTint()
	{
		return ItemTint.Color;
	}
	/// <summary>
	/// Item text color.
	/// </summary>
	public void SetItemTint(Color color)
	{
		ItemTint.Color = color;
	}
	/// <summary>
	/// Description text color.
	/// </summary>
	public Color GetDetailTint()
	{
		return DetailTint.Color;
	}
	/// <summary>
	/// Description text color.
	/// </summary>
	public void SetDetailTint(Color color)
	{
		DetailTint.Color = color;
	}
	
	/// <summary>
	/// Current menu page.
	/// </summary>
	public ScreenState GetScreen()
	{
		return screen;
	}
	private void SetScreen(ScreenState value)
	{
		screen = value;
	}
	/// <summary>
	/// Focused element.
	/// </summary>
	public int GetSelectedIndex()
	{
		return selectedIndex;
	}
	private void SetSelectedIndex(int value)
	{
		selectedIndex = value;
	}

	/// <summary>
	/// Updates the element background texture. Use this after you modified the gradient colors.
	/// </summary>
	public void EnsureGradientTexture()
	{
		bool outdated = gradientTexture == null;
		if(!outdated)
		{
			Color[] current = new Color[2];
			gradientTexture.GetData<Color>(current);
			outdated = current[0] != GradientTopColor || current[1] != GradientBottomColor;
		}
		if(outdated)
		{
			if(gradientTexture == null)
			{
				gradientTexture = new Texture2D(Game.GraphicsDevice, 1, 2);
			}
			gradientTexture.SetData<Color>(new []{GradientTopColor, GradientBottomColor});
		}
	}

	/// <summary>
	/// Closes the menu gently if possible.
	/// </summary>
	public void Close()
	{
		if(Enabled || Visible)
		{
			SetScreen(ScreenState.Closed);
		}
	}

	public override void Update(GameTime gameTime)
	{
		base.Update(gameTime);

		// Resets the page and firstUpdate so the component can be added again; selectedIndex and
		// itemHeights are kept.
		if(GetScreen() == ScreenState.Closed)
		{
			Game.Components.Remove(this);
			SetScreen(ScreenState.Main);
			Enabled = Visible = false;
			firstUpdate = true;
			return;
		}

		input.Update();
		if(firstUpdate)
		{
			firstUpdate = false;
			return;
		}
		PlayerIndex player;
		// Both calls write the same discarded player variable; only the booleans are used.
		bool confirm = input.IsConfirmPressed(ControllingPlayer, out player);
		bool cancel = input.IsCancelPressed(ControllingPlayer, out player);
		bool up = input.IsUpPressed(ControllingPlayer);
		bool down = input.IsDownPressed(ControllingPlayer);
		bool left = input.IsButtonPressed(Buttons.LeftThumbstickLeft, ControllingPlayer, out player) || input.IsButtonPressed(Buttons.DPadLeft, ControllingPlayer, out player) || input.IsKeyPressed(Keys.Left, ControllingPlayer, out player);
		bool right = input.IsButtonPressed(Buttons.LeftThumbstickRight, ControllingPlayer, out player) || input.IsButtonPressed(Buttons.DPadRight, ControllingPlayer, out player) || input.IsKeyPressed(Keys.Right, ControllingPlayer, out player);

		// Cancel steps back one page. On the screenshot page confirm does the same, so confirm
		// toggles between detail and screenshots, for an item that has screenshots.
		if(cancel || (confirm && GetScreen() == ScreenState.Screenshots))
		{
			if(GetScreen() == ScreenState.Screenshots)
			{
				SetScreen(ScreenState.Detail);
			}
			else if(GetScreen() == ScreenState.Detail)
			{
				SetScreen(ScreenState.Main);
			}
			else
			{
				// Cancel on the main page closes the menu.
				SetScreen(ScreenState.Closed);
			}
		}
		else if(confirm)
		{
			if(GetScreen() == ScreenState.Main)
			{
				SetScreen(ScreenState.Detail);
				// Opening Detail selects the first screenshot, or -1 when the item has none, which
				// keeps the Screenshots page unreachable for that item.
				screenshotIndex = Items[GetSelectedIndex()].GetFrameCount() > 0 ? 0 : -1;
				screenshotTimer = ScreenshotInterval;
			}
			else if(GetScreen() == ScreenState.Detail && screenshotIndex >= 0)
			{
				SetScreen(ScreenState.Screenshots);
			}
		}
		else if(up && GetScreen() == ScreenState.Main)
		{
			// Wraps around: with 5 items, up at 0 selects 4.
			SetSelectedIndex(GetSelectedIndex() == 0 ? Items.Length - 1 : GetSelectedIndex() - 1);
		}
		else if(down && GetScreen() == ScreenState.Main)
		{
			SetSelectedIndex(GetSelectedIndex() == Items.Length - 1 ? 0 : GetSelectedIndex() + 1);
		}
		else if(left != right && GetScreen() == ScreenState.Screenshots)
		{
			AdvanceScreenshot(right);
		}

		// Base target: the list starts just below the banner, or at the top when there is no
		// header image.
		scrollTarget = new Vector2(GetHorizontalMargin(), ItemSpacing + (HeaderImage != null ? BannerHeight : 0));
		// Example at 720 high with the banner: the base Y is 162, (720 - 162 - 60) / 122 = 4.08,
		// truncated to 4, minus 1 gives 3.
		int visibleBelow = (int) ((ScreenSize.Y - scrollTarget.Y - (ItemExpandedHeight - ItemCollapsedHeight)) / (ItemCollapsedHeight + ItemSpacing)) - 1; //Number of regular elements which can exist below the focused element
		if(visibleBelow < Items.Length)
		{
			// When the list doesn't fit, the selected item drifts from the top row (first item)
			// down by visibleBelow rows (last item). With 10 items and the last selected, Y = 162
			// + 3 * 122 - 9 * 122 = -570.
			scrollTarget.Y = MathHelper.Lerp(scrollTarget.Y, scrollTarget.Y + visibleBelow * (ItemCollapsedHeight + ItemSpacing), GetSelectedIndex() / (Items.Length - 1f));
			scrollTarget.Y -= (ItemCollapsedHeight + ItemSpacing) * GetSelectedIndex();
		}
		scrollPosition.X = GetHorizontalMargin();
		if(scrollPosition.Y < scrollTarget.Y)
		{
			// Moves at two thirds of the screen height per second, which is 480 px/s at 720,
			// clamped so it never overshoots the target.
			scrollPosition.Y = (float) Math.Min(scrollTarget.Y, scrollPosition.Y + (float) gameTime.ElapsedGameTime.TotalSeconds * ScreenSize.Y * 2/3);
		}
		else if(scrollPosition.Y > scrollTarget.Y)
		{
			scrollPosition.Y = (float) Math.Max(scrollTarget.Y, scrollPosition.Y - (float) gameTime.ElapsedGameTime.TotalSeconds * ScreenSize.Y * 2/3);
		}

		for(int i = 0; i < Items.Length; i++)
		{
			float targetHeight = ItemCollapsedHeight;
			if(i == GetSelectedIndex())
			{
				// The selected item grows to ItemExpandedHeight on Main, and on Detail or
				// Screenshots it fills the screen below the banner: 720 - 160 - 4 = 556.
				targetHeight = ItemExpandedHeight;
				if(GetScreen() == ScreenState.Detail || GetScreen() == ScreenState.Screenshots)
				{
					targetHeight = ScreenSize.Y - (HeaderImage != null ? BannerHeight : 0) - ItemSpacing * 2;
				}
			}

			if(itemHeights[i] < targetHeight)
			{
				// Heights change at 5/7 of the screen height per second, about 514 px/s at 720,
				// clamped at the target.
				itemHeights[i] = (float) Math.Min(targetHeight, itemHeights[i] + gameTime.ElapsedGameTime.TotalSeconds * ScreenSize.Y * 5 / 7.0);
			}
			else if(itemHeights[i] > targetHeight)
			{
				itemHeights[i] = (float) Math.Max(targetHeight, itemHeights[i] - gameTime.ElapsedGameTime.TotalSeconds * ScreenSize.Y * 5 / 7.0);
			}
		}

		screenshotTimer -= gameTime.ElapsedGameTime;
		if(screenshotTimer < TimeSpan.Zero)
		{
			AdvanceScreenshot(true);
		}
	}

	/// <param name="forward"> Forward or backward direction? </param>
	private void AdvanceScreenshot(bool forward)
	{
		screenshotTimer = ScreenshotInterval;
		if(Items[GetSelectedIndex()].GetFrameCount() > 0)
		{
			if(forward)
			{
				screenshotIndex = (screenshotIndex + 1) % Items[GetSelectedIndex()].GetFrameCount();
			}
			else
			{
				screenshotIndex = screenshotIndex > 0 ? (screenshotIndex - 1) : (Items[GetSelectedIndex()].GetFrameCount() - 1);
			}
		}
		else
		{
			screenshotIndex = -1;
		}
	}

	/// <summary>
	/// Draw order sets the layering: on Main the banner is drawn after the items, so scrolled items
	/// pass beneath it.
	/// </summary>
	public override void Draw(GameTime gameTime)
	{
		base.Draw(gameTime);
		if(GetScreen() == ScreenState.Closed)
		{
			return;
		}


		spriteBatch.Begin();
		switch(GetScreen())
		{
		case ScreenState.Main:
			DrawBackground();
			DrawItems();
			DrawBanner();
			break;
		case ScreenState.Detail:
			DrawBackground();
			DrawBanner();
			DrawDetail();
			break;
		case ScreenState.Screenshots:
			DrawBackground();
			DrawScreenshots();
			break;
		default:
			// Closed is handled above, so any other value reaching here is not a known page.
			throw new Exception("Invalid menu page: " + this.GetScreen());
		}
		spriteBatch.End();
	}

	/// <summary>
	/// The spriteBatch check makes repeated calls harmless; resources are created only once.
	/// </summary>
	protected override void LoadContent()
	{
		base.LoadContent();
		if(spriteBatch != null)
		{
			return;
		}

		spriteBatch = new SpriteBatch(Game.GraphicsDevice);
		whiteTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
		// A single white pixel, tinted and stretched, draws every solid rectangle.
		whiteTexture.SetData<Color>(new[] {Color.White});
		this.EnsureGradientTexture();
	}

	private void DrawBackground()
	{
		spriteBatch.Draw(whiteTexture, new Rectangle(0, 0, ScreenSize.X, ScreenSize.Y), BackgroundColor);
	}

	private void DrawBanner()
	{
		if(BannerHeight > 0 && HeaderImage != null)
		{
			spriteBatch.Draw(HeaderImage, new Rectangle(0, 0, ScreenSize.X, BannerHeight), Color.White);
		}
	}

	/// <summary>
	/// Starts at scrollPosition and stops once an item starts below the screen. Items above the top
	/// are still drawn, and the banner covers them. Each item adds ItemSpacing before its frame and
	/// again after it.
	/// </summary>
	private void DrawItems()
	{
		Vector2 position = scrollPosition;
		for(int i = 0; i < Items.Length && position.Y < ScreenSize.Y; i++)
		{
			if(i == GetSelectedIndex())
			{
				DrawSelectedItem(i, ref position);
			}
			else
			{
				DrawItem(i, ref position);
			}
			position.Y += ItemSpacing;
		}
	}
	private void DrawItem(int index, ref Vector2 position)
	{
		// Width is the screen minus both horizontal margins; height is the animated height, so the
		// frame grows and shrinks smoothly.
		Rectangle bounds = new Rectangle((int) position.X, (int) position.Y + ItemSpacing, (int) (ScreenSize.X - GetHorizontalMargin() * 2), (int) itemHeights[index]);
		position.Y = bounds.Bottom;
		DrawItemFrame(bounds, Items[index]);
	}
	private void DrawSelectedItem(int index, ref Vector2 position)
	{
		Rectangle bounds = new Rectangle((int) position.X, (int) position.Y + ItemSpacing, (int) (ScreenSize.X - GetHorizontalMargin() * 2), (int) itemHeights[index]);
		position.Y = bounds.Bottom;
		DrawItemFrame(bounds, Items[index]);

		// With MarkerSize 25, the marker starts 13 px in, inside the 50 px gap before the image,
		// and at a 180 high frame its top is 90 - 12 = 78 px down.
		int markerX = bounds.X + MarkerSize / 2 + MarkerSize % 2;
		int markerY = bounds.Y + bounds.Height / 2 - MarkerSize / 2;
		DrawFramedRectangle(new Rectangle(markerX, markerY, MarkerSize, MarkerSize), whiteTexture, MarkerColor, MarkerBorderColor, Padding);

		// Leaves room for the marker gap and the image, whose width is the expanded image height
		// times AspectRatio.
		int textLeft = (int) (MarkerSize * 4 + (ItemExpandedHeight - Padding * 4) * Items[index].AspectRatio + Padding);
		// The category text starts below the scaled title line and wraps within the rest of the
		// frame.
		int textTop = (int) (Font.MeasureString(Items[index].Key).Y * TitleScale + Padding * 2);
		Rectangle textBounds = new Rectangle(bounds.X + textLeft, bounds.Y + textTop, bounds.Width - textLeft - Padding, bounds.Height - textTop - Padding);
		TextExtensions.DrawWrappedString(spriteBatch, Font, Items[index].Category, textBounds, ItemTint);
	}
	private void DrawDetail()
	{
		TextureSet item = Items[GetSelectedIndex()];
		int top = HeaderImage == null ? 0 : BannerHeight;
		// The height is clamped to the space below the banner while itemHeights is still
		// animating.
		Rectangle bounds = new Rectangle((int) GetHorizontalMargin(), top + ItemSpacing, ScreenSize.X - (int) (GetHorizontalMargin() * 2), (int) Math.Min(ScreenSize.Y - top - ItemSpacing * 2, itemHeights[GetSelectedIndex()]));
		DrawItemFrame(bounds, item);

		Rectangle content = new Rectangle(bounds.X, bounds.Y + ItemCollapsedHeight + 28, bounds.Width, bounds.Height);
		// Example: a 556 high frame leaves 556 - 120 - 30 = 406; the lower bound of 0 keeps the
		// height valid while the frame is still growing from collapsed.
		content.Height = Math.Max(0, content.Height - ItemCollapsedHeight - 30);
		Rectangle half = new Rectangle(content.X, content.Y, content.Width / 2, content.Height);
		Rectangle textBounds = half;
		textBounds.X += (int) (Padding * 2.5f);
		textBounds.Width -= Padding * 4;
		// The description fills the left half; the screenshot, when present, takes the right half.
		TextExtensions.DrawWrappedString(spriteBatch, Font, item.Description, textBounds, DetailTint);
		if(screenshotIndex >= 0)
		{
			half.X += half.Width;
			half.Width -= (int) (Padding * 1.5f);
			// Capped to 16:9: at 1280 wide the half is 550, less 4 gives 546, so the height is at
			// most 307.
			half.Height = Math.Min(half.Height, (int) (half.Width * 9/16.0f));
			spriteBatch.Draw(item.GetTexture(screenshotIndex), half, Color.White);
		}
	}

	private void DrawItemFrame(Rectangle bounds, TextureSet item)
	{
		DrawFramedRectangle(bounds, gradientTexture, Color.White, DetailBorderColor, Padding);

		// On Detail the image stays at collapsed size; elsewhere it may reach the expanded height
		// less 4 paddings. It is never taller than the frame less 4 paddings, so 108 at 120.
		int maxHeight = GetScreen() == ScreenState.Detail ? ItemCollapsedHeight : ItemExpandedHeight - Padding * 4;
		int imageHeight = Math.Min(bounds.Height - Padding * 4, maxHeight);
		int imageWidth = (int) (imageHeight * item.AspectRatio);
		bounds = new Rectangle(bounds.X + MarkerSize * 2 + Padding, bounds.Y + Padding * 2, imageWidth, imageHeight);
		spriteBatch.Draw(item.GetTexture(), bounds, Color.White);

		Vector2 textPosition = new Vector2(bounds.X + imageWidth + MarkerSize * 2, bounds.Y);
		spriteBatch.DrawString(Font, item.Key, textPosition, ItemTextColor, 0, Vector2.Zero, TitleScale, SpriteEffects.None, 0);
		if(GetScreen() == ScreenState.Detail && item.Alternate != null)
		{
			// The alternate name appears only on Detail, one scaled title line below the title, at
			// 75% of the text colour.
			spriteBatch.DrawString(Font, item.Alternate, textPosition + Vector2.UnitY * (Font.LineSpacing * TitleScale), ItemTextColor * 0.75f, 0, Vector2.Zero, DescriptionScale, SpriteEffects.None, 0);
		}
	}
	/// <summary>
	/// The four border strips lie inside the bounds over the fill's edges and overlap at the
	/// corners, so the border never enlarges the rectangle.
	/// </summary>
	private void DrawFramedRectangle(Rectangle bounds, Texture2D texture, Color fill, Color border, int thickness)
	{
		spriteBatch.Draw(texture, bounds, fill); //background texture
		spriteBatch.Draw(whiteTexture, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), border); //fill the top
		spriteBatch.Draw(whiteTexture, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), border); //fill the left
		spriteBatch.Draw(whiteTexture, new Rectangle(bounds.X, bounds.Y + bounds.Height - thickness, bounds.Width, thickness), border); //fill the bottom
		spriteBatch.Draw(whiteTexture, new Rectangle(bounds.X + bounds.Width - thickness, bounds.Y, thickness, bounds.Height), border); //fill the right
	}

	/// <summary>
	/// Stretches the current frame over the whole screen; the counter appears only with two or more
	/// frames.
	/// </summary>
	private void DrawScreenshots()
	{
		TextureSet item = Items[GetSelectedIndex()];
		spriteBatch.Draw(item.GetTexture(screenshotIndex), new Rectangle(0, 0, ScreenSize.X, ScreenSize.Y), Color.White);

		int count = item.GetFrameCount();
		if(count < 2)
		{
			return;
		}
		string label = (screenshotIndex + 1) + " / " + count;
		// Centring on half the measured size puts the label, such as "2 / 5", at the middle of the
		// given point.
		Vector2 origin = Font.MeasureString(label) / 2;

		Vector2 position = new Vector2(spriteBatch.GraphicsDevice.Viewport.Width / 2f, ScreenshotLabelY);
		// Two shadow copies offset diagonally by 1.3 px on either side outline the counter text
		// drawn last.
		spriteBatch.DrawString(Font, label, position + 1.3f * Vector2.One, TextShadowColor, 0, origin, CounterScale, SpriteEffects.None, 0);
		spriteBatch.DrawString(Font, label, position - 1.3f * Vector2.One, TextShadowColor, 0, origin, CounterScale, SpriteEffects.None, 0);
		spriteBatch.DrawString(Font, label, position, TextColor, 0, origin, CounterScale, SpriteEffects.None, 0);
	}

	/// <summary>
	/// Margins scale with width: 89.6 at 1280, 32 at 800, and a fixed 5 below 480.
	/// </summary>
	private float GetHorizontalMargin()
	{
		if(ScreenSize.X >= 1280)
		{
			return ScreenSize.X * 0.07f;
		}
		if(ScreenSize.X >= 480)
		{
			return ScreenSize.X * 0.04f;
		}
		return 5;
	}
}
