/*
 * Provides owner-only mouse look. On spawn the main camera is parented under cameraTransform. Each
 * frame, mouse input plus any active punch offset accumulate into a pitch, clamped to ±80 and
 * applied to the camera, and a yaw applied to this object. Punch adds an offset for 0.075 seconds
 * and then subtracts exactly that amount, so overlapping punches stack and each one removes only
 * its own share.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;

public class CharacterView : NetworkBehaviour
{
    [SerializeField] internal Transform cameraTransform;

    private float mouseSensitivity = 2;

    private Vector2 mouseInput;
    private Vector2 playerRotation;

    private Vector2 punchRotation;

    public override void OnNetworkSpawn()
    {
        if (!IsOwner) return;

        //Parent camera to model, remove unwanted offset post-parent
        Camera.main.transform.parent = cameraTransform;
        Camera.main.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!IsOwner) return;

        RotateCamera();
    }

    private void RotateCamera()
    {
        //Converting input into Euler angles has a small layer of complexity
        mouseInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        // Punch values act as rates of 100 degrees per second per unit: a punch y of -2.5 raises
        // pitch by 250 degrees per second, about 18.75 degrees over its 0.075 seconds, tilting the
        // view down.
        playerRotation.x -= punchRotation.y * 100 * Time.deltaTime + mouseInput.y * mouseSensitivity;
        playerRotation.y += punchRotation.x * 100 * Time.deltaTime + mouseInput.x * mouseSensitivity;

        playerRotation.x = Mathf.Clamp(playerRotation.x, -80, 80);

        // Only pitch goes on the camera, which keeps its own local yaw; yaw is applied to the body
        // on the next line.
        cameraTransform.localEulerAngles = new Vector3(playerRotation.x, cameraTransform.localEulerAngles.y, 0);

        transform.localEulerAngles = new Vector3(0, playerRotation.y, 0);
    }

    internal IEnumerator Punch(Vector2 _punchRotation)
    {
        punchRotation += _punchRotation;
        yield return new WaitForSeconds(0.075f);
        punchRotation -= _punchRotation;
    }

    public override void OnNetworkDespawn()
    {
        // Detaching the camera keeps it from being destroyed along with this object.
        if (!IsOwner) return;

        //Parent camera to nothing
        Camera.main.transform.parent = null;
    }
}
