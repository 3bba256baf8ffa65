/// <summary>
/// Request posted to the wealth/addItem endpoint, carrying a single item id.
/// </summary>
class AddInventoryItem : Request
{
    public int itemId;

    public override string url
    {
        get { return "wealth/addItem"; }
    }
}
