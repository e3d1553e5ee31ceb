/*
 * Provides UI button handlers that start a client or a host using the address and port typed into
 * two text fields. Both then hide the connection canvas, lock the cursor and show the loaded
 * canvas. A shared five-second cooldown flag makes repeat presses of Join or Host do nothing.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using TMPro;
using System.Collections;

public class ConnectionManager : MonoBehaviour
{
    [SerializeField] private GameObject connectionCanvas;
    [SerializeField] private TMP_Text codeDisplay;

    [SerializeField] private GameObject loadedCanvas;
    [SerializeField] private TMP_Text errorDisplay;

    [SerializeField] private TMP_Text codeText;
    [SerializeField] private TMP_Text portText;

    private bool onCooldown;

    public void Join()
    {
        if (onCooldown) return;

        // The cooldown starts before any parsing, so a press whose input fails to parse still
        // blocks both buttons for five seconds.
        StartCoroutine(Cooldown());

        // Each field's text loses its last character before use; an empty text throws, and a port
        // that isn't a number throws in ushort.Parse before the client starts.
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(codeText.text[..^1], ushort.Parse(portText.text[..^1]));
        NetworkManager.Singleton.StartClient();

        connectionCanvas.SetActive(false);

        Cursor.lockState = CursorLockMode.Locked;
        loadedCanvas.SetActive(true);
    }

    public void Host()
    {
        if (onCooldown) return;

        StartCoroutine(Cooldown());

        NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(codeText.text[..^1], ushort.Parse(portText.text[..^1]));
        NetworkManager.Singleton.StartHost();

        connectionCanvas.SetActive(false);

        Cursor.lockState = CursorLockMode.Locked;
        loadedCanvas.SetActive(true);
    }

    public void Quit()
    {
        Application.Quit();
    }

    IEnumerator Cooldown()
    {
        onCooldown = true;
        yield return new WaitForSeconds(5);
        onCooldown = false;
    }
}
