/*
 * Stands for one connected client. In a scene text object named "Eliminations", its owner shows
 * the networked elimination count. On network spawn, the owning client asks the server to create a
 * character at a random spawn point, owned by the same client. SpawnPlayer repeats that request
 * after a three-second delay.
 */
using System.Collections;
using Unity.Netcode;
using UnityEngine;
using TMPro;

public class Player : NetworkBehaviour
{
    [SerializeField] GameObject characterPrefab;
    [SerializeField] Vector3[] spawnPoints;
    [SerializeField] TMP_Text eliminationsDisplay;

    internal NetworkVariable<int> eliminations = new NetworkVariable<int>();

    void Start()
    {
        foreach (TMP_Text text in FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
        {
            if (text.name == "Eliminations")
            {
                eliminationsDisplay = text;
                eliminationsDisplay.text = "0";
                return;
            }
        }
    }

    public override void OnNetworkSpawn()
    {
        // Subscribed on every copy before the owner check; the handler itself filters to the
        // owner.
        eliminations.OnValueChanged += EliminationsChanged;

        if (!IsOwner) return;

        SpawnCharacterServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    void SpawnCharacterServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;
        // RequireOwnership is off, so this check limits spawning to the owning client or the
        // server.
        if (senderClientId != OwnerClientId && senderClientId != NetworkManager.ServerClientId) return;

        // Needs at least one spawn point; the integer Random.Range excludes the upper bound, so
        // the index stays in range. The character is parented under this Player.
        GameObject character = Instantiate(characterPrefab, spawnPoints[Random.Range(0, spawnPoints.Length)], Quaternion.identity, transform);
        character.GetComponent<NetworkObject>().SpawnWithOwnership(OwnerClientId);
    }

    internal IEnumerator SpawnPlayer()
    {
        yield return new WaitForSeconds(3);

        SpawnCharacterServerRpc();
    }

    void EliminationsChanged(int previous, int current)
    {
        // Every copy shares the one "Eliminations" label, so only the owner writes its own count
        // there.
        if (!IsOwner) return;

        eliminationsDisplay.text = current.ToString();
    }
}
