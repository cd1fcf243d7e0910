/// <summary>
/// Holds one private string field and does nothing when constructed.
/// </summary>
internal sealed class Banner
{
	private string magic = "Expelliarmus";
	public Banner()
	{
	}
}
