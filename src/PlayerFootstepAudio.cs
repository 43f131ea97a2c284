/*
 * Plays a deck footstep sound at a fixed pace while movement input is held. Input is either the
 * four WASD keys or the raw Horizontal and Vertical axes. The pace restarts as soon as input
 * stops.
 */
using UnityEngine;

public class PlayerFootstepAudio : MonoBehaviour
{
    [Header("Footstep Settings")]
    public float stepInterval = 0.45f;

    [Header("Input")]
    public bool useWASDKeys = true;

    [Header("Debug")]
    public bool debugFootsteps = false;

    /// <summary>
    /// Seconds until the next step. At zero, the next moving frame plays a step at once because
    /// subtracting deltaTime takes it below zero.
    /// </summary>
    private float stepTimer = 0f;

    private void Update()
    {
        bool isMoving = false;

        if (useWASDKeys)
        {
            isMoving =
                Input.GetKey(KeyCode.W) ||
                Input.GetKey(KeyCode.A) ||
                Input.GetKey(KeyCode.S) ||
                Input.GetKey(KeyCode.D);
        }
        else
        {
            float horizontal = Input.GetAxisRaw("Horizontal");
            float vertical = Input.GetAxisRaw("Vertical");

            isMoving = Mathf.Abs(horizontal) > 0.1f || Mathf.Abs(vertical) > 0.1f;
        }

        if (!isMoving)
        {
            // Resetting to zero, rather than keeping the leftover interval, makes renewed movement
            // sound a step on its first frame.
            stepTimer = 0f;
            return;
        }

        stepTimer -= Time.deltaTime;

        if (stepTimer <= 0f)
        {
            if (GameAudioManager.Instance != null)
            {
                GameAudioManager.Instance.PlayDeckFootstep();

                if (debugFootsteps)
                {
                    Debug.Log("Footstep sound played");
                }
            }
            else
            {
                Debug.LogWarning("GameAudioManager.Instance отсутствует");
            }

            stepTimer = stepInterval;
        }
    }
}
