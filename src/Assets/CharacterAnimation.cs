/*
 * Picks one animator state per frame from the CharacterController's grounded flag and its velocity
 * in local space, and plays it only when it differs from the last state played. Floating takes
 * priority once the character has been off the ground for more than 0.1 seconds. Otherwise forward
 * and backward speed beyond 3.5 is checked before sideways speed, and anything slower falls back
 * to idle.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private CharacterController characterController;

    private const float velocityDeadzone = 3.5f;

    private const string idleState = "Idle";
    private const string runState = "Run";
    private const string leftState = "Left";
    private const string rightState = "Right";
    private const string floatingState = "Floating";
    private const string backState = "Back";

    private string currentState;

    /// <summary>
    /// Updated to the current time on every grounded frame, so it holds the last moment the
    /// character touched the ground.
    /// </summary>
    private float airStartTime;

    // Update is called once per frame
    private void Update()
    {
        //Counteract "fake falling" with a little tolerance
        //See CharacterMovement.cs for velocity calculations
        if (characterController.isGrounded) airStartTime = Time.time;
        else if (Time.time - airStartTime > 0.1f)
        {
            ChangeAnimationState(floatingState);
            return;
        }

        // Converting to local space makes z forward and x right relative to the body; a local
        // velocity of (4, 0, 5) plays Run because z is tested first.
        Vector3 localVelocity = transform.InverseTransformVector(characterController.velocity);

        if (localVelocity.z > velocityDeadzone) ChangeAnimationState(runState);
        else if (localVelocity.z < -velocityDeadzone) ChangeAnimationState(backState);
        else if (localVelocity.x > velocityDeadzone) ChangeAnimationState(rightState);
        else if (localVelocity.x < -velocityDeadzone) ChangeAnimationState(leftState);
        else ChangeAnimationState(idleState);
    }

    private void ChangeAnimationState(string newState)
    {
        // Without this check, animator.Play would restart the same clip every frame.
        if (currentState == newState) return;

        animator.Play(newState);
        currentState = newState;
    }
}
