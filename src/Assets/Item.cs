/*
 * Defines an item kind as a ScriptableObject asset; maxAmount caps one inventory stack.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item", menuName = "Items/Item")]
public class Item : ScriptableObject
{
    [SerializeField] internal int maxAmount = 1;
}
