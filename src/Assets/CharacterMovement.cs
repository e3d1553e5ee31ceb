using UnityEngine;
using Unity.Netcode;

public class CharacterMovement : NetworkBehaviour
{
    [SerializeField] private CharacterController characterController;

    public float maxVelocity = 6.5f;
    public float additionalAirVelocity = 3.5f;

    private float verticalVelocity;

    private void Update()
    {
        // Only the owning client moves its character; other copies follow the synced transform in
        // CharacterTransform.
        if (!IsOwner) return;

        Move();
    }

    private void Move()
    {
        Vector3 velocity = characterController.velocity;

        //Gravity
        verticalVelocity -= 9 * Time.deltaTime;

        Vector2 moveVelocity;

        //Moving on the ground vs in the air has different constraints
        if (characterController.isGrounded)
        {
            // Ground speed is capped at maxVelocity (6.5); in the air the cap is 6.5 + 3.5 = 10.
            moveVelocity = LimitVelocity(PlaneVelocity(new Vector2(velocity.x, velocity.z)), maxVelocity);

            //A small downward velocity prevents CharacterController from losing it's grounded status when going down slopes
            verticalVelocity = -5;
            // A jump replaces the -5 ground push with +5 upward, which gravity then reduces by 9
            // per second.
            if (Input.GetKey(KeyCode.Space)) verticalVelocity = 5;
        }
        else
        {
            //This is to prevent the bug where "fake falling" starts when running off an edge
            if (characterController.velocity.y == 0)
                verticalVelocity = characterController.velocity.y - 9 * Time.deltaTime;

            moveVelocity = LimitVelocity(PlaneVelocity(new Vector2(velocity.x, velocity.z)), maxVelocity + additionalAirVelocity);
        }

        Vector3 movement = new Vector3(moveVelocity.x, verticalVelocity, moveVelocity.y);

        characterController.Move(movement * Time.deltaTime);
    }

    /// <summary>
    /// Adds input along the input direction only until the speed along that direction reaches the
    /// limit: maxVelocity on the ground, 0.65 in the air. Each frame adds at most maxVelocity * 10
    /// * deltaTime, e.g. 65 / 60 ≈ 1.08 at 60 fps.
    /// </summary>
    private Vector2 PlaneVelocity(Vector2 velocity)
    {
        //Normalized vectors provide more consistent directional input from the player
        Vector3 rawInput = transform.rotation * new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical")).normalized;

        Vector2 inputPlaneDirection = new Vector2(rawInput.x, rawInput.z);

        float maxAirVelocity = 0.65f;

        if (characterController.isGrounded)
        {
            //Use maximum velocity as maximum air velocity to give ground velocity control
            maxAirVelocity = maxVelocity;
            velocity = Friction(velocity);
        }

        float velocityDot = Vector2.Dot(velocity, inputPlaneDirection);

        //Acceleration is essential for moving velocities
        float acceleration = maxVelocity * 10;

        //In-air velocity can either be lost or gained depending on the input direction
        float appliedAirVelocity = Mathf.Clamp(maxAirVelocity - velocityDot, 0, acceleration * Time.deltaTime);

        return velocity + appliedAirVelocity * inputPlaneDirection;
    }

    /// <summary>
    /// Rescales to the cap and keeps the direction; vectors below the cap are returned unchanged.
    /// </summary>
    private Vector2 LimitVelocity(Vector2 velocity, float maxVelocity)
    {
        if (velocity.magnitude < maxVelocity) return velocity;

        return velocity.normalized * maxVelocity;
    }

    private Vector2 Friction(Vector2 velocity)
    {
        //Various constants
        float velocityMagnitude = velocity.magnitude;
        // Below maxVelocity, friction removes 15 per second. Above it, friction removes the
        // current speed per second, so excess speed decays faster.
        float frictionConstant = velocityMagnitude < maxVelocity ? 15 : velocityMagnitude;

        // If this step overshoots past zero, the direction flips; that case is returned as zero.
        Vector2 velocityWithFriction = velocity - velocity.normalized * frictionConstant * Time.deltaTime;

        //This check resets very low velocities to 0.
        if (Vector2.Dot(velocityWithFriction, velocity) < 0) return Vector2.zero;

        return velocityWithFriction;
    }
}
