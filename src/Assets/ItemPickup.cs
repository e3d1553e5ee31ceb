using Unity.Netcode;

/* NetworkBehaviours are MonoBehaviours with Netcode functionality.
 * NetworkBehaviours are to be assigned to objects in the heirarchy.
 * When an object with a NetworkObject component is instantiated or spawned, it is usually considered "networked".
 * NetworkObjects also assign a NetworkID to the object, which is used to identify the object across the network.
 */

//The owner of this object is the player that spawns it.
//If an object is spawned with no owner, the server owns the object.

public class ItemPickup : NetworkBehaviour
{
    /// <summary>
    /// Item index and amount, synced from the server to all clients.
    /// </summary>
    internal NetworkVariable<NetworkInventoryItem> networkInventoryItem = new NetworkVariable<NetworkInventoryItem>();

    internal void Pickup(Inventory inventory)
    {
        // Runs on the picking client. Its inventory takes what fits, then the server removes the
        // pickup or shrinks it to the leftover.
        InventoryItem inventoryItem = inventory.AddItem(networkInventoryItem.Value.GetInventoryItem());

        if (inventoryItem == null) RemoveItemPickupServerRpc();

        else ChangeItemServerRpc(new NetworkInventoryItem(inventoryItem.item, inventoryItem.amount));
    }

    /// <summary>
    /// These RPCs are used to pass client-authoritative data to the server for the object they are attached to.
    /// 
    /// These RPCs are called by an object spawned by a client, whereas the RPCs in the character controller scripts
    ///     Are called by the player on an object that they do not own
    /// </summary>

    [ServerRpc(RequireOwnership = false)]
    private void RemoveItemPickupServerRpc()
    {
        gameObject.GetComponent<NetworkObject>().Despawn();
    }

    /// <summary>
    /// Both RPCs skip the ownership check because the client picking this up does not own it.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ChangeItemServerRpc(NetworkInventoryItem _networkInventoryItem)
    {
        networkInventoryItem.Value = _networkInventoryItem;
    }
}
