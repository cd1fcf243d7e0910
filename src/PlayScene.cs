using Microsoft.Xna.Framework;

internal sealed partial class PlayScene
{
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
			guides[index] = new Billboard(walls[index].GetPosition(), 0.5f, 0.5f, walls[index].GetNormal(), false, true);
			guides[index].SetTexture(stars.GetTexture());
		}
	}
}
