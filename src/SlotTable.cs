/// <summary>
/// Base of the saved tables (SaveData)
/// </summary>
public abstract class SlotTable
{
}
