/// <summary>
/// Teams of balls, panels and paddles; numbered from 0, one palette entry
/// and texture set each.
/// </summary>
internal enum Expression
{
	Neutral,
	Light,
	Dark,
}

/// <summary>
/// Panel cells, contiguous from 1.
/// </summary>
internal enum Cell
{
	Empty,
	Sq1,
	Sq2,
	Sq3,
	BallDark,
	BallLight,
	Ball1,
	Ball3,
}

/// <summary>
/// The kind of a level, indexing ScoreEntry's three slot tables.
/// </summary>
internal enum ButtonCode
{
	A,
	B,
	X,
	None = A,
}

/// <summary>
/// The 3D mode chosen in the options; MainMenuScreen casts the mode index to it.
/// </summary>
internal enum Difficulty
{
	None,
	Blue,
	Purple,
	Blue3,
	Purple3,
	Horizontal,
	Vertical,
	Double,
	Network,
	Arcade,
	Blue2,
	Purple2,
	Red = Horizontal,
	Red2 = Vertical,
	Flash = Double,
	Flash2 = Network,
}
