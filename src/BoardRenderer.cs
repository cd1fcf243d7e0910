using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Manages the creation and drawing of the board currently being played.
/// </summary>
internal sealed class BoardRenderer
{
	#region Nested class: TileSlot
	/// <summary>
	/// Combines a grid layer with the sprites used to draw it.
	/// </summary>
	private sealed class TileSlot
	{
		/// <summary> The layer we're drawing. </summary>
		public Grid Map;
		/// <summary>
		/// A 2D array of the sprites in this layer.
		/// </summary>
		public ModelSprite[,] Sprites;
		/// <summary>
		/// A boolean array indicating which cell kinds are used in this layer.
		/// </summary>
		public readonly bool[] KindsPresent = new bool[10];
	};
	#endregion

	/// <summary>
	/// Cell kinds up to this value have a texture for every colour set.
	/// </summary>
	private const int ColoredKindLimit = 5;

	/// <summary>
	/// The board we're drawing.
	/// </summary>
	private PinballTable field;
	/// <summary>
	/// A dictionary mapping an asset name to the texture loaded for that asset.
	/// </summary>
	private readonly Dictionary<string, Texture2D> assetTextureMap = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Array of items we can reuse, rather than deleting and re-creating
	/// every time the board changes.
	/// </summary>
	private TileSlot[] fieldDataItems = new TileSlot[0];
	/// <summary>
	/// A list of lists of points that indicate new, contiguous blocks of terrain.
	/// </summary>
	private List<List<Point>> split = new List<List<Point>>();

	/// <summary>
	/// Constructs a new BoardRenderer.
	/// </summary>
	/// <param name="game">The game that's instantiating this.</param>
	public BoardRenderer(Game game)
	{
		// As part of our constructor, load every possible
		// texture instead of loading them for every new board.
		for (int i = 0; i < 3; i++)
		{
			// LocalizedNames is read at indices 0, 1 and 2 here, so it must hold at least three
			// colour sets; GetTexture relies on the same table.
			foreach (KeyValuePair<Cell, string> pair in PinballTable.LocalizedNames[i])
			{
				// Set 0 loads every kind, the other sets only kinds up to ColoredKindLimit; a
				// higher kind under a non-zero colour would have no texture, which is why
				// GetTexture maps such kinds to the neutral set.
				if ((int)pair.Key <= ColoredKindLimit || i == 0)
				{
					// Dictionary.Add throws on a duplicate key, so two kinds or two sets sharing
					// one asset name would make construction fail.
					this.assetTextureMap.Add(pair.Value, game.Content.Load<Texture2D>(pair.Value));
				}
			}
		}
	}

	/// <summary>
	/// Update our graphics about a new board.
	/// </summary>
	/// <param name="field">The board that we are drawing now.</param>
	public void SetLevel(PinballTable field)
	{
		// This "0.5f" centers everything onto the correct location.
		Vector3 halfXYOffset = 0.5f * new Vector3(field.BoardWidth - 1, field.BoardHeight - 1, 0f);
		// The field is stored before the layers are built, and SetAlpha, UpdateTextures and
		// ApplyWorld all read it, so none of them may run before the first SetLevel.
		this.field = field;

		// Up the size of the array if we need to.
		if (this.fieldDataItems.Length < field.Targets.Count)
		{
			// The array only grows; a smaller board later keeps the longer array, and its extra
			// entries are nulled at the end of SetLevel.
			this.fieldDataItems = new TileSlot[field.Targets.Count];
		}

		// Make sure we have a TileSlot for every layer, then
		// build each layer.
		for (int i = 0; i < field.Targets.Count; i++)
		{
			// Existing slots are reused, but their Sprites array is always replaced, since board
			// dimensions may differ from the last level.
			if (this.fieldDataItems[i] == null) this.fieldDataItems[i] = new TileSlot();
			this.fieldDataItems[i].Map = field.Targets[i];
			this.fieldDataItems[i].Sprites = new ModelSprite[field.BoardWidth, field.BoardHeight];

			// KindsPresent is reused across levels, so it has to be reset before this layer is
			// scanned.
			for (int j = 0; j < this.fieldDataItems[i].KindsPresent.Length; j++)
			{
				this.fieldDataItems[i].KindsPresent[j] = false;
			}

			// Remake every block.
			for (int j = 0; j < field.BoardWidth; j++)
			{
				for (int k = 0; k < field.BoardHeight; k++)
				{
					Cell blockTerrainType = this.fieldDataItems[i].Map.Cells[j, k];
					if (blockTerrainType != Cell.Empty)
					{
						// KindsPresent has ten entries, so a cell kind of 10 or more would throw
						// here.
						this.fieldDataItems[i].KindsPresent[(int)blockTerrainType] = true;

						// Every lower coloured kind counts as used as well.
						for (Cell fakeType = blockTerrainType - 1;
							(int)fakeType > 0 && (int)fakeType < ColoredKindLimit;
							fakeType--)
						{
							// With ColoredKindLimit 5, a kind-4 block also marks kinds 3, 2 and 1;
							// kind 0 and kinds of 5 or more are never marked by this loop.
							this.fieldDataItems[i].KindsPresent[(int)fakeType] = true;
						}

						// Each block's position will have to be changed to fit our context.
						this.fieldDataItems[i].Sprites[j, k] = new ModelSprite(this.GetTexture(blockTerrainType, this.fieldDataItems[i].Map.Owner), new Vector3(j, k, this.fieldDataItems[i].Map.Depth) - halfXYOffset, 0.9f);
						// The projection is captured once here; a later change to the camera's
						// projection does not reach sprites already built.
						this.fieldDataItems[i].Sprites[j, k].projection = Camera.Current.Projection;
					}
				}
			}
		}

		// Clear the extra entries in the array.
		for (int i = field.Targets.Count; i < this.fieldDataItems.Length; i++)
		{
			this.fieldDataItems[i] = null;
		}
	}

	/// <summary>
	/// Sets the transparency of every block on the board.
	/// </summary>
	/// <param name="alpha">The new alpha value.</param>
	public void SetAlpha(float alpha)
	{
		// Loops over field.Targets.Count rather than the slot array, which can be longer than the
		// number of layers.
		for (int i = 0; i < this.field.Targets.Count; i++)
		{
			for (int j = 0; j < this.field.BoardWidth; j++)
			{
				for (int k = 0; k < this.field.BoardHeight; k++)
				{
					// Empty cells never got a sprite, and UpdateTextures nulls emptied ones, so
					// the null check is required.
					if (this.fieldDataItems[i].Sprites[j, k] != null)
					{
						this.fieldDataItems[i].Sprites[j, k].alpha = alpha;
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes the blocks of emptied cells and refreshes the textures of the others.
	/// </summary>
	public void UpdateTextures()
	{
		Cell kind;
		for (int i = 0; i < this.field.Targets.Count; i++)
		{
			for (int j = 0; j < this.field.BoardWidth; j++)
			{
				for (int k = 0; k < this.field.BoardHeight; k++)
				{
					if (this.fieldDataItems[i].Sprites[j, k] != null)
					{
						kind = this.fieldDataItems[i].Map.Cells[j, k];
						// Once a cell is emptied its sprite is dropped for good; only SetLevel can
						// make it again.
						if (kind == Cell.Empty)
						{
							// We can safely remove this block, because it's empty.
							this.fieldDataItems[i].Sprites[j, k] = null;
						}
						else if ((int)kind <= ColoredKindLimit)
						{
							// Get the (new) texture
							this.fieldDataItems[i].Sprites[j, k].texture = this.GetTexture(kind, this.fieldDataItems[i].Map.Owner);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the layers of the board.
	/// </summary>
	/// <param name="firstLayerFirst">Whether the layers get drawn in order or in reverse order.
	/// Only layers whose active flag differs from this are drawn.</param>
	/// <param name="continuePlaying">Whether play goes on.</param>
	/// <param name="view">The view matrix.</param>
	/// <param name="proj">The projection matrix.</param>
	public void ApplyWorld(bool firstLayerFirst, bool continuePlaying, ref Matrix view, ref Matrix proj)
	{
		// Going forwards stops at Count, going backwards stops at -1, so every layer index is
		// visited exactly once.
		int end = firstLayerFirst ? this.field.Targets.Count : -1;
		int step = firstLayerFirst ? 1 : -1;
		int layer = firstLayerFirst ? 0 : this.field.Targets.Count - 1;
		while (layer != end)
		{
			// A call with true draws only inactive layers, a call with false only active ones, so
			// the two calls together draw each layer once.
			if (this.fieldDataItems[layer].Map.IsActive != firstLayerFirst)
			{
				this.DrawSlot(this.fieldDataItems[layer], ref view);
			}
			layer += step;
		}
	}

	/// <summary>
	/// Draws one layer, working from the edges towards the middle.
	/// </summary>
	/// <param name="slot">The layer to draw.</param>
	/// <param name="view">The view matrix.</param>
	private void DrawSlot(TileSlot slot, ref Matrix view)
	{
		// Both loops close in from each end; on an odd size the middle row or column is met once,
		// and the left<right and top<bottom checks stop it being drawn twice.
		for (int left = 0, right = this.field.BoardWidth - 1; left <= right; left++, right--)
		{
			// With a height of 3, top and bottom go (0, 2) then (1, 1), so row 1 is drawn by one
			// call only.
			for (int top = 0, bottom = this.field.BoardHeight - 1; top <= bottom; top++, bottom--)
			{
				this.DrawCell(slot, left, top, ref view);
				if (left < right)
				{
					this.DrawCell(slot, right, top, ref view);
				}
				if (top < bottom)
				{
					this.DrawCell(slot, left, bottom, ref view);
					if (left < right)
					{
						this.DrawCell(slot, right, bottom, ref view);
					}
				}
			}
		}
	}

	/// <summary>
	/// Draws the block of a single cell, if the cell isn't empty.
	/// </summary>
	private void DrawCell(TileSlot slot, int x, int y, ref Matrix view)
	{
		// This checks the live map rather than the sprite, so a cell emptied since the last
		// UpdateTextures is already skipped; a cell with a kind but no sprite would throw.
		if (slot.Map.Cells[x, y] == Cell.Empty)
		{
			return;
		}
		slot.Sprites[x, y].view = view;
		slot.Sprites[x, y].Draw();
	}

	/// <summary>
	/// Finds the texture that has been loaded for a specific cell kind
	/// and owner colour.
	/// </summary>
	/// <param name="terrain">The cell kind to find.</param>
	/// <param name="rockColor">The colour set of the texture.</param>
	/// <returns>The found texture.</returns>
	private Texture2D GetTexture(Cell terrain, Expression rockColor)
	{
		// Kinds above ColoredKindLimit only have a texture in the neutral set, so the owner colour
		// is ignored for them.
		Expression rockToUse = ((int)terrain > ColoredKindLimit) ? Expression.Neutral : rockColor;
		string assetName = PinballTable.LocalizedNames[(int)rockToUse][terrain];
		if (!this.assetTextureMap.ContainsKey(assetName))
		{
			// Any asset that was not loaded in the constructor ends up here.
			throw new System.Exception();
		}
		return this.assetTextureMap[assetName];
	}
}
