/// <summary>
/// Holds a mutable stack pairing an Item asset with a count; AddItem changes amount in place.
/// </summary>
public class InventoryItem
{
    internal Item item;
    internal int amount;

    public InventoryItem(Item _item, int _amount)
    {
        item = _item;
        amount = _amount;
    }
}
