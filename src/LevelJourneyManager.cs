/*
 * Drives a timed voyage to an island. Start subscribes to the ship's destruction event and calls
 * StartLevel, which resets the timer and island, shows the first normal camera and starts ship
 * events. While the level runs, Update counts remainingTime down each frame and uses the fraction
 * elapsed to move the island from its start marker to its finish marker and to fill the progress
 * UI. The timer reaching zero ends the level as a win and a destroyed ship ends it as a loss. The
 * flags make whichever comes first final, and both outcomes stop events, disable player control
 * and free the cursor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelJourneyManager : MonoBehaviour
{
    [Header("State")]
    public bool levelStarted = false;
    public bool levelFinished = false;
    public bool levelFailed = false;

    [Header("Ship")]
    public ShipHealth shipHealth;

    [Header("Journey Time")]
    public float journeyDuration = 180f;

    [Header("Island Movement")]
    public Transform island;
    public Transform islandStartPoint;
    public Transform islandFinishPoint;

    /// <summary>
    /// Counts down from journeyDuration to 0.
    /// </summary>
    public float remainingTime;

    [Header("Cameras")]
    public Camera[] normalCameras;
    public Camera islandWinCamera;

    [Header("Player Control")]
    public Behaviour playerMovementScript;
    public Behaviour cameraLookScript;

    [Header("UI")]
    public Slider journeySlider;
    public TMP_Text journeyText;
    public TMP_Text levelResultText;

    [Header("Systems")]
    public ShipEventManager shipEventManager;

    private void Start()
    {
        remainingTime = journeyDuration;

        if (levelResultText != null)
        {
            levelResultText.gameObject.SetActive(false);
        }

        if (islandWinCamera != null)
        {
            islandWinCamera.gameObject.SetActive(false);
        }

        if (shipHealth != null)
        {
            // Unsubscribed in OnDestroy, so the ship's event no longer reaches this object once it
            // is destroyed.
            shipHealth.OnShipDestroyed += OnShipDestroyed;
        }

        ResetIsland();
        StartLevel();
    }



    private void OnDestroy()
    {
        if (shipHealth != null)
        {
            shipHealth.OnShipDestroyed -= OnShipDestroyed;
        }
    }

    private void Update()
    {
        // Once the level ends either way, the timer, the island and the UI all freeze.
        if (!levelStarted || levelFinished || levelFailed)
        {
            return;
        }

        // The timer updates first, so on the final frame the island moves with progress 1 and
        // lands exactly on the finish point.
        UpdateJourneyTimer();
        UpdateIslandPosition();
        UpdateUI();
    }

    public void StartLevel()
    {
        levelStarted = true;
        levelFinished = false;
        levelFailed = false;

        remainingTime = journeyDuration;

        ResetIsland();



        if (levelResultText != null)
        {
            levelResultText.gameObject.SetActive(false);
        }

        if (islandWinCamera != null)
        {
            islandWinCamera.gameObject.SetActive(false);
        }

        EnableNormalCameras();

        if (shipEventManager != null)
        {
            shipEventManager.StartEventLoop();
        }
    }

    private void UpdateJourneyTimer()
    {
        remainingTime -= Time.deltaTime;
        // The clamp keeps the time from going negative, so progress never passes 1.
        remainingTime = Mathf.Clamp(remainingTime, 0f, journeyDuration);

        if (remainingTime <= 0f)
        {
            CompleteLevel();
        }
    }

    private void UpdateIslandPosition()
    {
        if (island == null || islandStartPoint == null || islandFinishPoint == null)
        {
            return;
        }

        // Fraction of the journey covered. With journeyDuration 180 and 45 s left, progress = 1 -
        // 0.25 = 0.75.
        float progress = 1f - (remainingTime / journeyDuration);

        island.position = Vector3.Lerp(
            islandStartPoint.position,
            islandFinishPoint.position,
            progress
        );

        island.rotation = Quaternion.Lerp(
            islandStartPoint.rotation,
            islandFinishPoint.rotation,
            progress
        );
    }

    private void ResetIsland()
    {
        if (island == null || islandStartPoint == null)
            return;

        island.position = islandStartPoint.position;
        island.rotation = islandStartPoint.rotation;
    }

    private void CompleteLevel()
    {
        // Returns early if the loss path has already run.
        if (levelFinished || levelFailed)
        {
            return;
        }

        levelFinished = true;
        levelStarted = false;

        if (shipEventManager != null)
        {
            shipEventManager.StopEventLoop();
        }

        // Корабль перестаёт ломаться, когда добрался до острова
        if (shipHealth != null)
        {
            // Only the win path turns decay off.
            shipHealth.SetDecay(false);
        }

        DisablePlayerControl();
        SwitchToIslandCamera();

        if (levelResultText != null)
        {
            levelResultText.gameObject.SetActive(true);
            levelResultText.text = "УРОВЕНЬ ПРОЙДЕН!\nОстров достигнут!";
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void OnShipDestroyed()
    {
        // Returns early if the win path has already run.
        if (levelFinished || levelFailed)
        {
            return;
        }

        levelFailed = true;
        levelStarted = false;

        if (shipEventManager != null)
        {
            shipEventManager.StopEventLoop();
        }

        DisablePlayerControl();

        if (levelResultText != null)
        {
            levelResultText.gameObject.SetActive(true);
            levelResultText.text = "КОРАБЛЬ РАЗРУШЕН!\nКонец игры";
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void SwitchToIslandCamera()
    {
        DisableNormalCameras();

        if (islandWinCamera != null)
        {
            islandWinCamera.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Island Win Camera не назначена в LevelJourneyManager.");
        }
    }

    private void DisableNormalCameras()
    {
        if (normalCameras == null)
        {
            return;
        }

        foreach (Camera cam in normalCameras)
        {
            if (cam != null)
            {
                cam.gameObject.SetActive(false);
            }
        }
    }

    private void EnableNormalCameras()
    {
        if (normalCameras == null)
        {
            return;
        }

        for (int i = 0; i < normalCameras.Length; i++)
        {
            if (normalCameras[i] != null)
            {
                // Only the first camera in the array is switched on; the rest stay off.
                normalCameras[i].gameObject.SetActive(i == 0);
            }
        }
    }

    private void DisablePlayerControl()
    {
        if (playerMovementScript != null)
        {
            playerMovementScript.enabled = false;
        }

        if (cameraLookScript != null)
        {
            cameraLookScript.enabled = false;
        }
    }

    private void UpdateUI()
    {
        float progress = 1f - (remainingTime / journeyDuration);

        if (journeySlider != null)
        {
            journeySlider.value = progress;
        }

        if (journeyText != null)
        {
            // Rounds up, so 44.2 s left shows as 45, and 0 appears only on the final frame.
            int secondsLeft = Mathf.CeilToInt(remainingTime);
            journeyText.text = "До острова: " + secondsLeft + " сек.";
        }
    }
}
