/*
 * Serializes a stack for the network, replacing the Item asset with its index in ItemReference's
 * table alongside the amount.
 */
using Unity.Netcode;

public struct NetworkInventoryItem : INetworkSerializable
{
    internal int itemId;
    internal int amount;

    public NetworkInventoryItem(Item item, int _amount)
    {
        itemId = ItemReference.Instance.IndexOfItem(item);
        amount = _amount;
    }

    internal InventoryItem GetInventoryItem()
    {
        // The index is resolved against the receiver's own table, so it maps to the same asset
        // only if both tables share the same order.
        return new InventoryItem(ItemReference.Instance.items[itemId], amount);
    }

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref itemId);
        serializer.SerializeValue(ref amount);
    }
}
