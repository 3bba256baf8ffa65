/// <summary>
/// Slot that hands its swaps to its backpack when one is set.
/// </summary>
public class StorageSlot : StandartItemSlot
{
    internal Backpack backpack;

    protected override Artifact Replace(Artifact item)
    {
        return backpack != null ? backpack.Replace(this, item) : base.Replace(item);
    }
}
