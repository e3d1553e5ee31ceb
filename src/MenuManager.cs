/*
 * Escape toggles between the pause menu and the game canvas, but only when the connection screen
 * is hidden, and frees the cursor while the menu is open. Leave shuts down networking and puts the
 * canvases back to the connection screen state.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    [SerializeField] GameObject connectionCanvas;
    [SerializeField] GameObject menuCanvas;
    [SerializeField] GameObject gameCanvas;
    [SerializeField] GameObject loadedCanvas;

    void Update()
    {
        if (connectionCanvas.activeSelf) return;
        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            menuCanvas.SetActive(!menuCanvas.activeSelf);
            // Reads the menu state after it has been flipped, so the game canvas always ends up as
            // the opposite of the menu.
            gameCanvas.SetActive(!menuCanvas.activeSelf);

            if (menuCanvas.activeSelf)
            {
                Cursor.lockState = CursorLockMode.None;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
    }

    public void Leave()
    {
        Unity.Netcode.NetworkManager.Singleton.Shutdown();
        
        menuCanvas.SetActive(false);
        gameCanvas.SetActive(true);
        loadedCanvas.SetActive(false);
        connectionCanvas.SetActive(true);
    }
}
