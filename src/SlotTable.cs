/// <summary>
/// SKELETON (contract): base of SaveData.
/// </summary>
public abstract class SlotTable
{
}
