/*
 * Trails a target with smoothing at the starting offset, copies only the target's yaw, and
 * destroys itself once the target is gone.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
    [SerializeField] Transform follow;
    Vector3 followOffset;
    Vector3 velocity;

    void Start()
    {
        // Local position captured once, then added to the target's world position.
        followOffset = transform.localPosition;
    }

    void Update()
    {
        if (!follow)
        {
            Destroy(gameObject);
            return;
        }

        // Uses the fixed physics step as the smoothing time, so the lag behind the target stays
        // short.
        transform.position = Vector3.SmoothDamp(transform.position, follow.position + followOffset, ref velocity, Time.fixedDeltaTime);
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, follow.eulerAngles.y, transform.eulerAngles.z);
    }
}
