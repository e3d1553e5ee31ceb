/*
 * Holds a replicated health value that starts at 100 and shows it in the scene text object named
 * "Health". Damage comes in through a server RPC that any client may call. When health would reach
 * zero, the server credits the sender's Player with an elimination, starts the owner's respawn
 * coroutine and despawns this object. Healing is capped at 100. Each replicated change fires
 * HealthChanged, which updates the text only on the owning instance.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Character : NetworkBehaviour
{
    [SerializeField] internal CharacterView characterView;

    private const float maxHealth = 100;

    private NetworkVariable<float> health = new NetworkVariable<float>(maxHealth);

    private TMP_Text healthDisplay;

    private void Start()
    {
        //Hard coded for convenience
        TMP_Text[] texts = FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);

        foreach (TMP_Text text in texts)
        {
            // Only the first text named "Health" is used, and the loop stops there; if no text has
            // that name, healthDisplay stays null.
            if (text.name != "Health") continue;

            healthDisplay = text;
            healthDisplay.text = maxHealth.ToString();
            return;
        }
    }

    public override void OnNetworkSpawn()
    {
        health.OnValueChanged += HealthChanged;
    }

    /// <param name="serverRpcParams">The Netcode-provided RPC parameters.</param>

    [ServerRpc(RequireOwnership = false)]
    internal void DamageServerRpc(float damage, ServerRpcParams serverRpcParams = default)
    {
        // Reaching exactly zero also counts as elimination: at health 10, damage 10 eliminates,
        // while at health 20, damage 15 leaves 5.
        if ((health.Value - damage) <= 0)
        {
            //Player has been eliminated

            health.Value = 0;

            // The kill is credited to whichever client sent the RPC, looked up by its id among the
            // connected clients.
            if (NetworkManager.ConnectedClients[serverRpcParams.Receive.SenderClientId].PlayerObject.TryGetComponent(out Player senderPlayer)) senderPlayer.eliminations.Value++;

            // The respawn coroutine is started on the owner's Player component rather than on this
            // object, which is despawned on the next line.
            if (NetworkManager.ConnectedClients[OwnerClientId].PlayerObject.TryGetComponent(out Player player)) player.StartCoroutine(player.SpawnPlayer());

            gameObject.GetComponent<NetworkObject>().Despawn();
        }
        else
        {
            //Player was damaged

            health.Value -= damage;
        }
    }

    private void HealthChanged(float previous, float current)
    {
        //Server Authority: only update our display text if we are the owner of this version of the object.
        if (!IsOwner) return;

        healthDisplay.text = current.ToString();
    }

    internal void Heal(float healing)
    {
        // Heal clamps at 100, so health 90 healed by 15 becomes 100, not 105.
        if ((health.Value + healing) > maxHealth)
        {
            health.Value = maxHealth;
        }
        else
        {
            health.Value += healing;
        }
    }
}
