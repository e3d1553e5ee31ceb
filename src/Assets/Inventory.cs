/*
 * Provides a three-slot inventory, seeded at Start with every serialized item at its full stack.
 * On the owning instance, each frame handles picking up with F through a 5-unit camera raycast,
 * selecting with the number keys, using by holding the left mouse button, and dropping with Q.
 * Only Utility items can be equipped, and a utility on cooldown blocks using, switching away and
 * dropping. Dropping sends the stack to the server, which spawns a pickup 2.5 units ahead of the
 * camera.
 */
using UnityEngine;
using Unity.Netcode;

public class Inventory : NetworkBehaviour
{
    [SerializeField] private Character character;
    [SerializeField] private GameObject itemPickupPrefab;
    [SerializeField] private Item[] items;

    /// <summary>
    /// A null entry is an empty slot, and slot i is selected by number key i + 1.
    /// </summary>
    private InventoryItem[] inventory = new InventoryItem[3];
    private InventoryItem equippedItem;

    private const float itemPickupRange = 5;

    private void Start()
    {
        foreach (Item item in items)
        {
            // The leftover returned by AddItem is ignored, so items that find no room at Start are
            // not kept.
            AddItem(new InventoryItem(item, item.maxAmount));
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Server Authority: We only want to perform these actions if we own a client version of a character
        if (!IsOwner) return;

        PickupItem();
        SelectItem();

        UseItem();
        DropItem();
    }

    private void UseItem()
    {
        if (!Input.GetKey(KeyCode.Mouse0)) return;
        if (equippedItem == null) return;

        //Special case for utilities
        if (equippedItem.item is Utility utility)
        {
            if (utility.onCooldown) return;
            utility.Use(character);
            // onCooldown lives on the Utility asset, so every slot holding that same asset sees
            // one shared flag.
            StartCoroutine(utility.Cooldown(character));
        }
    }

    private void SelectItem()
    {
        int selectKey = (int)KeyCode.Alpha1;

        for (int i = 0; i < inventory.Length; i++)
        {
            // Alpha1 to Alpha3 are consecutive KeyCode values, so adding i gives the key for slot
            // i; pressing the key of an empty slot unequips.
            if (Input.GetKeyDown((KeyCode)(selectKey + i))) EquipItem(inventory[i]);
        }
    }

    private void EquipItem(InventoryItem inventoryItem)
    {
        if (inventoryItem == null)
        {
            equippedItem = null;
            return;
        }

        //You wouldn't double equip an item
        if (inventoryItem == equippedItem) return;

        //Special case for utilities
        if (equippedItem != null)
        {
            // Switching away from a utility whose cooldown is running is refused.
            if (equippedItem.item is Utility utility) if (utility.onCooldown) return;
        }

        // A non-utility item is never equipped, and the previous selection stays.
        if (inventoryItem.item is not Utility) return;

        equippedItem = inventoryItem;
    }

    /// <summary>
    /// Tops up the first matching stack that isn't full, recursing with any overflow, and otherwise
    /// takes the first empty slot; it returns the unplaced remainder, or null when everything fit.
    /// </summary>
    internal InventoryItem AddItem(InventoryItem inventoryItem)
    {
        //Returns leftover stacked items
        for (int i = 0; i < inventory.Length; i++)
        {
            InventoryItem item = inventory[i];

            if (item == null) continue;
            if (item.item != inventoryItem.item) continue;

            // A full stack is skipped so that another stack of the same item can absorb the
            // amount.
            if (item.amount >= item.item.maxAmount) continue;

            // With maxAmount 5, a slot holding 3 and an add of 4 gives an overflow of 2: the slot
            // is set to 5 and the 2 recurse into a further stack or an empty slot.
            int overflowItems = item.amount + inventoryItem.amount - inventoryItem.item.maxAmount;

            if (overflowItems > 0)
            {
                item.amount = item.item.maxAmount;
                return AddItem(new InventoryItem(inventoryItem.item, overflowItems));
            }
            else item.amount += inventoryItem.amount;
            return null;
        }

        //Find first empty slot
        for (int i = 0; i < inventory.Length; i++)
        {
            if (inventory[i] != null) continue;

            inventory[i] = inventoryItem;
            return null;
        }

        //No empty slot to fit items in
        return inventoryItem;
    }

    private void PickupItem()
    {
        if (!Input.GetKeyDown(KeyCode.F)) return;
        // The ray starts at the camera and reaches itemPickupRange units along its forward
        // direction.
        if (!Physics.Raycast(character.characterView.cameraTransform.position, character.characterView.cameraTransform.forward, out RaycastHit hit, itemPickupRange)) return;
        if (!hit.collider.TryGetComponent(out ItemPickup pickup)) return;

        // Pickup calls back into AddItem on this inventory and keeps whatever does not fit on the
        // ground.
        pickup.Pickup(this);
    }

    private void DropItem()
    {
        if (!Input.GetKeyDown(KeyCode.Q)) return;
        if (equippedItem == null) return;

        //Special case for utilities
        if (equippedItem.item is Utility utility)
        {
            if (utility.onCooldown) return;
        }

        for (int i = 0; i < inventory.Length; i++)
        {
            // The equipped slot is found by reference, since equippedItem is one of the slot
            // objects.
            if (equippedItem == inventory[i])
            {
                // The RPC carries the item as a table index plus an amount, because the Item asset
                // itself is not sent.
                DropItemServerRpc(new NetworkInventoryItem(equippedItem.item, equippedItem.amount));
                inventory[i] = null;
                EquipItem(null);
                break;
            }
        }
    }

    /// <summary>
    /// This is a default ServerRpc, so only the owner of this object may call it.
    /// </summary>
    [ServerRpc]
    private void DropItemServerRpc(NetworkInventoryItem networkInventoryItem)
    {
        Transform cameraTransform = character.characterView.cameraTransform;

        // Spawning half the pickup range ahead, 2.5 units, puts the dropped item within reach of
        // the F raycast.
        GameObject itemPickup = Instantiate(itemPickupPrefab, cameraTransform.position + cameraTransform.forward * (itemPickupRange / 2), Quaternion.identity, null);
        // The value is set before Spawn so that clients receive it together with the spawn.
        itemPickup.GetComponent<ItemPickup>().networkInventoryItem.Value = networkInventoryItem;
        itemPickup.GetComponent<NetworkObject>().Spawn();
    }
}
