/*
 * Runs random ship emergencies. After StartEventLoop, a coroutine waits a random time whenever no
 * event is active. It then starts either a knot event, which turns on hull decay until a knot
 * point reports completion, or a rocks event, which shows the helm and counts down until the rock
 * minigame starts. The shared fields eventActive, currentEvent and rockMinigameStarted decide what
 * each callback does. The completion handlers end the event after a two-second message, while
 * StopEventLoop ends everything at once.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class ShipEventManager : MonoBehaviour
{
    public enum ShipEventType
    {
        None,
        KnotDamage,
        RocksAhead
    }

    [Header("State")]
    public ShipEventType currentEvent = ShipEventType.None;
    public bool eventActive = false;
    /// <summary>
    /// Set by StartEventLoop and cleared by StopEventLoop; the random loop runs only while it is
    /// true.
    /// </summary>
    public bool eventsEnabled = false;

    [Header("References")]
    public ShipHealth shipHealth;
    public RockDodgeMinigameManager rockDodgeMinigame;

    [Header("Event Objects")]
    public KnotPoint[] knotPoints;
    public HelmPoint helmPoint;

    [Header("UI")]
    public TMP_Text eventMessageText;

    [Header("Random Event Timing")]
    public float minTimeBetweenEvents = 8f;
    public float maxTimeBetweenEvents = 16f;

    [Header("Knot Event")]
    public float knotDamagePerSecond = 0.8f;

    [Header("Rock Event")]
    public float rockWarningTime = 10f;
    public float rockIgnoreDamage = 20f;

    private Coroutine eventRoutine;
    private Coroutine rockWarningRoutine;

    private KnotPoint activeKnotPoint;
    /// <summary>
    /// True once the helm minigame begins for the current rocks event. This stops the warning
    /// countdown from dealing its ignore damage.
    /// </summary>
    private bool rockMinigameStarted = false;

    private void Start()
    {
        HideAllEventObjects();
        ShowMessage("");
    }

    public void StartEventLoop()
    {
        // A second call while the loop runs is ignored, so only one loop coroutine exists.
        if (eventsEnabled)
            return;

        eventsEnabled = true;

        if (eventRoutine != null)
            StopCoroutine(eventRoutine);

        eventRoutine = StartCoroutine(RandomEventLoop());
    }

    public void StopEventLoop()
    {
        eventsEnabled = false;

        if (eventRoutine != null)
        {
            StopCoroutine(eventRoutine);
            eventRoutine = null;
        }

        EndCurrentEventImmediately();
    }

    private IEnumerator RandomEventLoop()
    {
        while (eventsEnabled)
        {
            // While an event runs, the loop just waits frame by frame; a fresh random gap starts
            // after the event ends.
            if (!eventActive)
            {
                float waitTime = Random.Range(minTimeBetweenEvents, maxTimeBetweenEvents);
                yield return new WaitForSeconds(waitTime);

                if (eventsEnabled && !eventActive)
                    StartRandomEvent();
            }

            yield return null;
        }
    }

    private void StartRandomEvent()
    {
        // Integer Random.Range excludes the upper bound, so this picks 0 (knot) or 1 (rocks) with
        // equal chance.
        int eventId = Random.Range(0, 2);

        if (eventId == 0)
            StartKnotEvent();
        else
            StartRocksEvent();
    }

    private void StartKnotEvent()
    {
        // With no knot points the event is skipped and eventActive stays false, so the loop simply
        // waits again.
        if (knotPoints == null || knotPoints.Length == 0)
        {
            Debug.LogWarning("Нет KnotPoint в ShipEventManager.");
            return;
        }

        eventActive = true;
        currentEvent = ShipEventType.KnotDamage;
        rockMinigameStarted = false;

        HideHelmPoint();

        activeKnotPoint = GetRandomKnotPoint();

        // A null entry in knotPoints ends the event at once.
        if (activeKnotPoint == null)
        {
            Debug.LogWarning("Не найден доступный KnotPoint.");
            EndCurrentEventImmediately();
            return;
        }

        activeKnotPoint.gameObject.SetActive(true);
        // The point is reset and relinked each time because the same knot point can be picked
        // again later.
        activeKnotPoint.isCompleted = false;
        activeKnotPoint.eventManager = this; 
        activeKnotPoint.UpdateVisualManually();

        if (shipHealth != null)
        {
            // Overwrites the health component's decay rate. At 0.8 per second, ten seconds of
            // waiting cost 8 health before protection.
            shipHealth.decayPerSecond = knotDamagePerSecond;
            shipHealth.SetDecay(true);
        }

        ShowMessage("ПОВРЕЖДЕНИЕ!\nПодбеги к канату и завяжи узел!");

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayEventAlarm();
    }

    private KnotPoint GetRandomKnotPoint()
    {
        if (knotPoints == null || knotPoints.Length == 0)
            return null;

        int index = Random.Range(0, knotPoints.Length);
        return knotPoints[index];
    }

    private void StartRocksEvent()
    {
        eventActive = true;
        currentEvent = ShipEventType.RocksAhead;
        rockMinigameStarted = false;

        if (shipHealth != null)
            shipHealth.SetDecay(false);

        HideAllKnotPoints();

        if (helmPoint != null)
        {
            helmPoint.gameObject.SetActive(true);
            helmPoint.eventManager = this;
        }

        if (rockDodgeMinigame != null)
            rockDodgeMinigame.eventManager = this;

        ShowMessage("ВНИМАНИЕ: СКАЛЫ!\nБеги к штурвалу и нажми E!");

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayEventAlarm();

        if (rockWarningRoutine != null)
            StopCoroutine(rockWarningRoutine);

        rockWarningRoutine = StartCoroutine(RockWarningTimer());
    }

    /// <summary>
    /// Counts rockWarningTime down per frame and shows whole seconds rounded up. It exits quietly
    /// if the event ends, changes or the minigame starts. If time runs out first, the ship takes
    /// rockIgnoreDamage and the event ends two seconds later.
    /// </summary>
    private IEnumerator RockWarningTimer()
    {
        float timer = rockWarningTime;

        while (timer > 0f)
        {
            if (!eventActive || currentEvent != ShipEventType.RocksAhead || rockMinigameStarted)
                yield break;

            timer -= Time.deltaTime;

            if (eventMessageText != null)
            {
                eventMessageText.text =
                    "ВНИМАНИЕ: СКАЛЫ!\nБеги к штурвалу!\nОсталось: " + Mathf.CeilToInt(timer);
            }

            yield return null;
        }

        if (eventActive && currentEvent == ShipEventType.RocksAhead && !rockMinigameStarted)
        {
            if (shipHealth != null)
                shipHealth.DamageShip(rockIgnoreDamage);

            ShowMessage("Ты не успел к штурвалу!\nКорабль получил урон!");
            EndCurrentEventAfterDelay(2f);
        }
    }

    /// <summary>
    /// Ignored unless a knot event is current. The reward is 10 plus the shop's knot bonus, or,
    /// with no shop, 5 per stored knot reward level: level 2 gives 20.
    /// </summary>
    public void OnKnotEventCompleted()
    {
        if (currentEvent != ShipEventType.KnotDamage)
            return;

        if (shipHealth != null)
            shipHealth.SetDecay(false);

        int reward = 10;

        if (ShopManager.Instance != null)
            reward += ShopManager.Instance.GetKnotBonusCoins();
        else
            reward += PlayerPrefs.GetInt("KnotRewardLevel", 0) * 5;

        // Coins go to the first PlayerProgress found; if none exists, the reward is shown but not
        // paid.
        PlayerProgress progress = FindObjectOfType<PlayerProgress>();
        if (progress != null)
            progress.AddCoins(reward);

        ShowMessage("Узел завязан!\n+" + reward + " монет");

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayReward();

        EndCurrentEventAfterDelay(2f);
    }

    /// <summary>
    /// Ignored unless a rocks event is current; stopping the countdown here means its ignore damage
    /// can no longer fire.
    /// </summary>
    public void OnRockMinigameStarted()
    {
        if (currentEvent != ShipEventType.RocksAhead)
            return;

        rockMinigameStarted = true;

        if (rockWarningRoutine != null)
        {
            StopCoroutine(rockWarningRoutine);
            rockWarningRoutine = null;
        }

        ShowMessage("");
    }

    /// <summary>
    /// Coins for the rocks event are paid by the minigame, not here.
    /// </summary>
    public void OnRockEventCompleted()
    {
        if (currentEvent != ShipEventType.RocksAhead)
            return;

        ShowMessage("Скалы пройдены!");

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayReward();

        EndCurrentEventAfterDelay(2f);
    }

    /// <summary>
    /// The event stays active during the delay, so the loop cannot start another until
    /// EndCurrentEvent runs.
    /// </summary>
    private void EndCurrentEventAfterDelay(float delay)
    {
        StartCoroutine(EndEventRoutine(delay));
    }

    private IEnumerator EndEventRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        EndCurrentEvent();
    }

    /// <summary>
    /// Returns all shared state to idle: decay off, countdown stopped, event objects hidden,
    /// message cleared and flags reset.
    /// </summary>
    private void EndCurrentEvent()
    {
        if (shipHealth != null)
            shipHealth.SetDecay(false);

        if (rockWarningRoutine != null)
        {
            StopCoroutine(rockWarningRoutine);
            rockWarningRoutine = null;
        }

        HideAllEventObjects();
        ShowMessage("");

        activeKnotPoint = null;
        rockMinigameStarted = false;
        currentEvent = ShipEventType.None;
        eventActive = false;
    }

    /// <summary>
    /// Same reset as EndCurrentEvent without the delay, used when the loop stops or no knot point
    /// is found.
    /// </summary>
    private void EndCurrentEventImmediately()
    {
        if (shipHealth != null)
            shipHealth.SetDecay(false);

        if (rockWarningRoutine != null)
        {
            StopCoroutine(rockWarningRoutine);
            rockWarningRoutine = null;
        }

        HideAllEventObjects();
        ShowMessage("");

        activeKnotPoint = null;
        rockMinigameStarted = false;
        currentEvent = ShipEventType.None;
        eventActive = false;
    }

    private void HideAllEventObjects()
    {
        HideAllKnotPoints();
        HideHelmPoint();
    }

    private void HideAllKnotPoints()
    {
        if (knotPoints == null)
            return;

        foreach (KnotPoint knot in knotPoints)
        {
            if (knot != null)
                knot.gameObject.SetActive(false);
        }
    }

    private void HideHelmPoint()
    {
        if (helmPoint != null)
            helmPoint.gameObject.SetActive(false);
    }

    private void ShowMessage(string message)
    {
        if (eventMessageText == null)
            return;

        eventMessageText.text = message;
        // Hides the text object for an empty message and shows it otherwise.
        eventMessageText.gameObject.SetActive(!string.IsNullOrEmpty(message));
    }
}
