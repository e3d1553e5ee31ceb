/*
 * Provides a persistent singleton that holds the item table; any later copy destroys its own
 * GameObject.
 */
using UnityEngine;

public class ItemReference : MonoBehaviour
{
    public static ItemReference Instance;

    [SerializeField] internal Item[] items;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public int IndexOfItem(Item item)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (item == items[i])
            {
                return i;
            }
        }

        // An item missing from the table yields index 0, the first entry.
        return 0;
    }
}
