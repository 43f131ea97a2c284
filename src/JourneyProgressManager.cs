/*
 * Counts a fixed journey time down to zero while showing progress on a slider, a seconds-left
 * label and a ship icon moved between two UI points. The countdown pauses while ship health
 * reports game over. When time runs out, the level ends once: player movement and look behaviours
 * are disabled, the island camera replaces the normal one, the completion panel appears and the
 * cursor is freed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class JourneyProgressManager : MonoBehaviour
{
    [Header("Journey Settings")]
    public float journeyDuration = 180f;
    /// <summary>
    /// Seconds left: set to journeyDuration in Start and kept between 0 and journeyDuration.
    /// </summary>
    public float remainingTime;
    /// <summary>
    /// True by default, so the countdown runs from the first frame; cleared on completion.
    /// </summary>
    public bool journeyStarted = true;
    public bool journeyFinished;

    [Header("Ship Health")]
    public ShipHealth shipHealth;

    [Header("UI")]
    public Slider journeySlider;
    public RectTransform shipIcon;
    public RectTransform shipIconStartPoint;
    public RectTransform shipIconEndPoint;

    public TMP_Text journeyText;

    [Header("Complete Screen")]
    public GameObject levelCompletePanel;
    public TMP_Text completeText;

    [Header("Scene Names")]
    public string mainMenuSceneName = "MainMenu";

    [Header("Cameras")]
    public Camera normalCamera;
    public Camera islandCamera;

    [Header("Player Control")]
    public Behaviour playerMovementScript;
    public Behaviour cameraLookScript;

    void Start()
    {
        remainingTime = journeyDuration;

        if (journeySlider != null)
        {
            journeySlider.minValue = 0f;
            journeySlider.maxValue = 1f;
            journeySlider.value = 0f;
            // The slider only displays progress and cannot be dragged.
            journeySlider.interactable = false;
        }

        if (levelCompletePanel != null)
        {
            levelCompletePanel.SetActive(false);
        }

        // The scene starts on the normal camera, with the island camera off until arrival.
        if (islandCamera != null)
        {
            islandCamera.gameObject.SetActive(false);
        }

        if (normalCamera != null)
        {
            normalCamera.gameObject.SetActive(true);
        }

        UpdateUI();
    }

    void Update()
    {
        if (!journeyStarted || journeyFinished)
        {
            return;
        }

        // Если корабль разбит - время больше не считается
        if (shipHealth != null && shipHealth.IsGameOver)
        {
            return;
        }

        remainingTime -= Time.deltaTime;
        // Clamping stops a final long frame from pushing the time below zero, so progress never
        // passes 1 and the label never shows a negative count.
        remainingTime = Mathf.Clamp(remainingTime, 0f, journeyDuration);

        UpdateUI();

        if (remainingTime <= 0f)
        {
            CompleteJourney();
        }
    }

    void UpdateUI()
    {
        // Progress runs from 0 to 1: with 180 seconds in total and 45 left it is 1 - 0.25 = 0.75,
        // so the slider reads 0.75 and the icon sits three quarters of the way along.
        float progress = 1f - (remainingTime / journeyDuration);

        if (journeySlider != null)
        {
            journeySlider.value = progress;
        }

        if (journeyText != null)
        {
            // Rounding up keeps the label at 1 until the time actually reaches zero, so 0.3
            // seconds left still shows 1.
            int secondsLeft = Mathf.CeilToInt(remainingTime);
            journeyText.text = "До острова: " + secondsLeft + " сек.";
        }

        if (shipIcon != null &&
            shipIconStartPoint != null &&
            shipIconEndPoint != null)
        {
            shipIcon.position = Vector3.Lerp(
                shipIconStartPoint.position,
                shipIconEndPoint.position,
                progress
            );
        }
    }

    void CompleteJourney()
    {
        // Makes completion take effect only once if it is reached again.
        if (journeyFinished)
        {
            return;
        }

        journeyFinished = true;
        journeyStarted = false;

        // Ensures the end screen runs at normal speed even if time had been slowed or stopped.
        Time.timeScale = 1f;

        DisablePlayerControl();
        SwitchToIslandCamera();

        if (levelCompletePanel != null)
        {
            levelCompletePanel.SetActive(true);
        }

        if (completeText != null)
        {
            completeText.text = "ВЫ ДОПЛЫЛИ ДО ОСТРОВА!";
        }

        // Frees the cursor so the completion screen can be used with the mouse once look control
        // is off.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void DisablePlayerControl()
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

    void SwitchToIslandCamera()
    {
        if (normalCamera != null)
        {
            normalCamera.gameObject.SetActive(false);
        }

        if (islandCamera != null)
        {
            islandCamera.gameObject.SetActive(true);
        }
    }

    public void ReturnToMainMenu()
    {
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SceneManager.LoadScene(mainMenuSceneName);
    }
}
