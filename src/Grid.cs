using System;
using Microsoft.Xna.Framework;

/// <summary>
/// One panel layer of a level, in the plane z = Depth; cell (x, y) spans [x, x+1] x [y, y+1].
/// </summary>
internal sealed class Grid : IComparable
{
	internal readonly int Depth;
	
	internal readonly Cell[,] Cells;
	
	internal readonly Expression Owner;
	
	internal bool IsActive = true;
	
	private readonly int width, height;
	
	private static Point[] neighbours = new Point[8];
	
	private static readonly Point noPoint = new Point(-1, -1);
	
	internal Grid(int columns, int rows, int depth, Expression owner)
	{
		Cells = new Cell[columns, rows];
		Depth = depth;
		Owner = owner;
		width = columns;
		height = rows;
	}
	
	/// <summary>
	/// Copies the cell values into a new array of the same size, so edits to the copy's cells leave
	/// the original's array untouched.
	/// </summary>
	internal Grid(Grid other) : this(other.width, other.height, other.Depth, other.Owner)
	{
		System.Array.Copy(other.Cells, Cells, Cells.Length);
	}
	
	/// <summary>
	/// Grids sort by Depth. Comparing with null or with anything that is not a Grid throws.
	/// </summary>
	public int CompareTo(object other)
	{
		if (other == null || !(other is Grid))
		{
			throw new System.Exception();
		}
		return Depth.CompareTo((other as Grid).Depth);
	}
	
	/// <summary>
	/// Reads the panel text: one line per row (the first line is row 0), one digit per cell, the
	/// digit being the Cell value (0 = Empty). Blank lines and surrounding whitespace are skipped.
	/// </summary>
	internal void Set(string text)
	{
		int y = 0;
		foreach (string line in text.Split('\n'))
		{
			string row = line.Trim();
			if (row.Length < 1)
			{
				continue;
			}
			for (int x = 0; x < width; x++)
			{
				Cells[x, y] = (Cell)(row[x] - '0');
			}
			y++;
		}
	}

	internal bool IsCleared()
	{
		foreach (Cell cell in Cells)
		{
			if (cell != Cell.Empty)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True when the ball's front reaches this layer's plane from its centre's side and the cell
	/// under the ball's centre is not empty; the normal faces against the travel.
	/// </summary>
	internal bool IsCollidable(Piece ball, out Point cell, out Vector3 normal)
	{
		cell = noPoint;
		normal = Vector3.Zero;
		float z = ball.GetVelocity().Z;
		if (z > 0f ? ball.Position.Z >= Depth || ball.Position.Z + ball.Size < Depth : z >= 0f || ball.Position.Z <= Depth || ball.Position.Z - ball.Size > Depth)
		{
			return false;
		}
		int x = (int)Math.Floor(ball.Position.X), y = (int)Math.Floor(ball.Position.Y);
		if (x < 0 || y < 0 || x >= width || y >= height || Cells[x, y] == Cell.Empty)
		{
			return false;
		}
		cell = new Point(x, y);
		normal = z > 0f ? -Vector3.UnitZ : Vector3.UnitZ;
		return true;
	}
}
