/// <summary>
/// Delegate that receives an item type, the new balance and the amount added.
/// </summary>
public delegate void PurchaseCallback(ItemType type, int balance, int amountAdded);
