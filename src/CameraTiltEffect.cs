/*
 * Rolls this transform around its local Z axis against the dodge manager's sideways offset while
 * that minigame runs, easing back to its starting rotation otherwise. Shake starts a short timer
 * during which the local position jitters around its starting point. Both effects work from the
 * local pose captured in Start.
 */
using UnityEngine;

public class CameraTiltEffect : MonoBehaviour
{
    [Header("References")]
    public RockDodgeMinigameManager dodgeManager;

    [Header("Tilt")]
    public float maxTiltAngle = 6f;
    public float tiltSmoothness = 6f;

    [Header("Shake")]
    public float shakeDuration = 0.25f;
    public float shakeStrength = 0.12f;

    private Quaternion startLocalRotation;
    private Vector3 startLocalPosition;

    private float shakeTimer;

    void Start()
    {
        startLocalRotation = transform.localRotation;
        startLocalPosition = transform.localPosition;
    }

    void Update()
    {
        UpdateTilt();
        UpdateShake();
    }

    void UpdateTilt()
    {
        if (dodgeManager == null || !dodgeManager.isPlaying)
        {
            transform.localRotation = Quaternion.Lerp(
                transform.localRotation,
                startLocalRotation,
                tiltSmoothness * Time.deltaTime
            );

            return;
        }

        // Offset divided by its maximum gives a fraction that is negated, so the roll opposes the
        // offset: an offset of 2 with a maximum of 4 gives -0.5, and with the default 6 degrees
        // the target roll is -3 degrees.
        float normalized = -(dodgeManager.worldOffsetX / dodgeManager.maxWorldOffsetX);

        float targetZ = normalized * maxTiltAngle;

        Quaternion target =
            startLocalRotation * Quaternion.Euler(0f, 0f, targetZ);

        transform.localRotation = Quaternion.Lerp(
            transform.localRotation,
            target,
            tiltSmoothness * Time.deltaTime
        );
    }

    void UpdateShake()
    {
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.deltaTime;

            // The jitter comes from a unit sphere with z zeroed, so the position moves only in
            // local x and y by up to shakeStrength.
            Vector3 offset = Random.insideUnitSphere * shakeStrength;
            offset.z = 0f;

            transform.localPosition = startLocalPosition + offset;
        }
        else
        {
            transform.localPosition = Vector3.Lerp(
                transform.localPosition,
                startLocalPosition,
                10f * Time.deltaTime
            );
        }
    }

    public void Shake()
    {
        shakeTimer = shakeDuration;
    }
}
