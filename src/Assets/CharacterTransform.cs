using Unity.Netcode;
using UnityEngine;

public class CharacterTransform : NetworkBehaviour
{
    /// <summary>
    /// Network variables can invoke events when their values are modified, these events recieve previous and current values.
    /// Network variables also contain permissions regarding which side of the network can modify the values.
    /// 
    /// Network variables also contain automatic sync prioritisation based on changes.
    /// </summary>

    private NetworkVariable<Vector3> networkPosition = new NetworkVariable<Vector3>(Vector3.zero, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    private NetworkVariable<float> networkRotation = new NetworkVariable<float>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

    private Vector3 positionVelocity;

    /// <summary>
    /// SmoothDamp time to reach the target; larger values smooth more but lag more.
    /// </summary>
    private float interpolationTime = 0.05f;

    private Vector3 lastPosition;
    private float lastRotation;
    private float timeSinceLastUpdate;

    /// <summary>
    /// The owner sends position and rotation only when they changed since the last fixed step;
    /// timeSinceLastUpdate counts time since the last change.
    /// </summary>
    private void FixedUpdate()
    {
        //Server Authority: we want to transmit our client data to the server if we own a client version of a character
        if (!IsOwner) return;

        if (transform.position != lastPosition)
        {
            TransmitPositionServerRpc(transform.position);
            timeSinceLastUpdate = 0;
        }

        if (lastRotation != transform.eulerAngles.y)
        {
            TransmitRotationServerRpc(transform.eulerAngles.y);
            timeSinceLastUpdate = 0;
        }

        //Standard sync timeout
        if (timeSinceLastUpdate > 0.125f * 60)
            TransmitRotationServerRpc(transform.eulerAngles.y);

        // Saved after the checks so the next fixed step compares against this step's values.
        lastPosition = transform.position;
        lastRotation = transform.eulerAngles.y;
        // After 0.125 * 60 = 7.5 s with no change, rotation is resent every fixed step until a
        // change resets this counter.
        timeSinceLastUpdate += Time.fixedDeltaTime;
    }

    private void Update()
    {
        //Server Authority: we want to consume server data on the client versions of characters
        if (IsOwner) return;

        ConsumeTransform();
    }

    private void ConsumeTransform()
    {
        // Non-owners glide toward the server position, while rotation snaps.
        transform.position = Vector3.SmoothDamp(transform.position, networkPosition.Value, ref positionVelocity, interpolationTime);
        transform.eulerAngles = new Vector3(0, networkRotation.Value, 0);
    }

    /// <summary>
    /// These RPCs are used to pass client-authoritative data to the server for the object they are attached to.
    /// 
    /// If this project were complete, you'd use variables you apply to the object itself to store this data, not the object transform.
    /// </summary>

    [ServerRpc]
    internal void TransmitPositionServerRpc(Vector3 position)
    {
        networkPosition.Value = position;   //Data is consumed by all non-owner client versions of this object
    }

    /// <summary>
    /// Both RPCs keep the default ownership requirement, so only the owning client can write these
    /// values.
    /// </summary>
    [ServerRpc]
    internal void TransmitRotationServerRpc(float rotation)
    {
        networkRotation.Value = rotation;   //Data is consumed by all non-owner client versions of this object
    }
}
