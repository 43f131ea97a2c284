/*
 * Runs a rhythm-style knot-tying minigame on a UI panel. StartMinigame takes control from the
 * player, lays out one screen position per circle and starts a coroutine that spawns circles one
 * at a time, each with an approach ring shrinking toward it. A click is graded by how far the
 * elapsed time sits from approachTime, which adds score and mistakes and draws a rope segment
 * between consecutive successful hits; a circle left unclicked becomes a miss. Update counts down
 * the shared time limit, and running out of time or reaching maxMistakes fails the run. Clearing
 * every circle repairs the ship, grants coins and marks the KnotPoint done, and either outcome
 * hides the panel 1.2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KnotMinigame : MonoBehaviour
{
    [Header("UI")]
    public RectTransform panel;
    public Button circlePrefab;
    public Image ropeSegmentPrefab;

    public TMP_Text infoText;
    public TMP_Text resultText;

    [Header("Minigame Settings")]
    public int circlesToClick = 6;
    public float totalTimeLimit = 20f;
    public float margin = 120f;

    [Header("Osu Timing")]
    public float approachTime = 1.4f;
    public float hitWindowPerfect = 0.12f;
    public float hitWindowGood = 0.25f;
    public float hitWindowBad = 0.4f;

    public float delayBetweenCircles = 0.25f;

    [Header("Approach Circle")]
    public float approachStartScale = 2.4f;
    public float approachEndScale = 1f;

    [Header("Rope Animation")]
    public float ropeThickness = 20f;
    public float ropeGrowSpeed = 900f;

    public float repairAmount = 20f;
    public int rewardCoins = 10;

    [Header("Score")]
    public int perfectScore = 300;
    public int goodScore = 150;
    public int badScore = 50;
    public int missPenalty = 1;
    public int maxMistakes = 5;

    [Header("Colors")]
    public Color normalCircleColor = Color.white;
    public Color perfectColor = Color.green;
    public Color goodColor = Color.yellow;
    public Color badColor = new Color(1f, 0.45f, 0f);
    public Color missColor = Color.red;

    [Header("Player Control")]
    public Behaviour playerMovementScript;
    public Behaviour cameraLookScript;

    [Header("Rewards")]
    public ShipHealth shipHealth;
    public PlayerProgress playerProgress;

    /// <summary>
    /// One anchored position per circle, indexed by currentIndex; GeneratePositions fills it and
    /// ClearMinigame empties it.
    /// </summary>
    private List<Vector2> positions = new List<Vector2>();
    private List<Image> ropeSegments = new List<Image>();
    /// <summary>
    /// Only hits that scored above zero land here, so the rope links successive successful circles
    /// and skips over misses and too-early clicks.
    /// </summary>
    private readonly List<Vector2> successfulHitPositions = new List<Vector2>();

    private Button currentCircle;
    private RectTransform currentCircleRect;
    private RectTransform currentApproachRect;
    private Image currentCircleImage;

    private KnotPoint currentPoint;

    /// <summary>
    /// Serves both as the index of the circle on screen and as the count of circles already
    /// resolved; HitCircle and MissCircle each add one.
    /// </summary>
    private int currentIndex;
    private int score;
    private int mistakes;

    private float totalTimer;
    /// <summary>
    /// Seconds since the current circle spawned; a click is graded by comparing this value with
    /// approachTime.
    /// </summary>
    private float circleTimer;

    private bool isPlaying;
    /// <summary>
    /// True only while the current circle can still be judged; a hit or a miss clears it, which
    /// ends the wait loop in SpawnCircleSequence.
    /// </summary>
    private bool currentCircleActive;
    /// <summary>
    /// OnCurrentCircleClicked ignores clicks while a rope segment is growing.
    /// </summary>
    private bool ropeIsAnimating;

    private Coroutine circleRoutine;

    /// <summary>
    /// The object starts hidden, and StartMinigame is what shows it.
    /// </summary>
    private void Start()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // A destroyed ship stops the knot where it stands: no reward and no return of control.
        if (shipHealth != null && shipHealth.IsGameOver)
        {
            isPlaying = false;
        }

        if (!isPlaying)
        {
            return;
        }

        totalTimer -= Time.deltaTime;

        if (infoText != null)
        {
            infoText.text =
                $"Узел: {currentIndex}/{circlesToClick}\n" +
                $"Время: {totalTimer:F1}\n" +
                $"Ошибки: {mistakes}/{maxMistakes}\n" +
                $"Очки: {score}";
        }

        // FailMinigame clears isPlaying, so on later frames Update stops at its early return.
        if (totalTimer <= 0f)
        {
            FailMinigame("Время вышло");
        }
    }

    /// <summary>
    /// Entry point, called with the knot being tied; counters and timers are reset before anything
    /// is shown.
    /// </summary>
    public void StartMinigame(KnotPoint point)
    {
        currentPoint = point;
        currentIndex = 0;
        score = 0;
        mistakes = 0;
        totalTimer = totalTimeLimit;
        isPlaying = true;
        currentCircleActive = false;
        ropeIsAnimating = false;

        // Activation has to come before StartCoroutine below, because Unity cannot start
        // coroutines on an inactive object.
        gameObject.SetActive(true);

        if (playerMovementScript != null)
        {
            playerMovementScript.enabled = false;
        }

        if (cameraLookScript != null)
        {
            cameraLookScript.enabled = false;
        }

        // A free cursor is needed to click the UI circles.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // ClearMinigame stops coroutines left from an earlier run and empties positions, so it has
        // to run before GeneratePositions refills the list.
        ClearMinigame();
        GeneratePositions();

        if (resultText != null)
        {
            resultText.text = "";
        }

        circleRoutine = StartCoroutine(SpawnCircleSequence());
    }

    private void GeneratePositions()
    {
        positions.Clear();

        float panelWidth = panel.rect.width;
        float panelHeight = panel.rect.height;

        for (int i = 0; i < circlesToClick; i++)
        {
            Vector2 pos = GeneratePointPosition(i, panelWidth, panelHeight);
            positions.Add(pos);
        }
    }

    /// <summary>
    /// Spreads circles evenly across the width, waves them vertically with a sine, jitters both
    /// axes and keeps them margin units inside the panel edges. Example with width 1200, height 600
    /// and 6 circles: step = 1200 / 7 ≈ 171.4, so index 1 gets baseX ≈ -257.1 and base y = sin(1.5)
    /// × 150 ≈ 149.6. Jitter of ±60 and ±78 is added, then x is clamped to [-480, 480] and y to
    /// [-180, 180].
    /// </summary>
    private Vector2 GeneratePointPosition(int index, float width, float height)
    {
        float step = width / (circlesToClick + 1);
        float baseX = -width / 2f + step * (index + 1);
        float y = Mathf.Sin(index * 1.5f) * height * 0.25f;

        float x = baseX + Random.Range(-60f, 60f);
        y += Random.Range(-height * 0.13f, height * 0.13f);

        float clampedX = Mathf.Clamp(x, -width / 2f + margin, width / 2f - margin);
        y = Mathf.Clamp(y, -height / 2f + margin, height / 2f - margin);

        return new Vector2(clampedX, y);
    }

    private IEnumerator SpawnCircleSequence()
    {
        // Each pass shows one circle and waits until the late edge of the Bad window passes or
        // the circle is clicked. Both HitCircle and MissCircle advance currentIndex, so the loop
        // always moves on.
        while (currentIndex < circlesToClick && isPlaying)
        {
            SpawnCurrentCircle();

            circleTimer = 0f;
            currentCircleActive = true;

            while (circleTimer < approachTime + hitWindowBad && currentCircleActive && isPlaying)
            {
                circleTimer += Time.deltaTime;

                // t goes past 1 after approachTime, but Mathf.Lerp clamps it, so the ring stays at
                // approachEndScale through the late window. With the defaults, circleTimer 0.7
                // gives t = 0.5 and a scale of 1.7.
                float t = circleTimer / approachTime;
                float scale = Mathf.Lerp(approachStartScale, approachEndScale, t);

                if (currentApproachRect != null)
                {
                    currentApproachRect.localScale = Vector3.one * scale;
                }

                yield return null;
            }

            // Still active after the late edge of the Bad window means no click happened, and the
            // circle counts as a miss.
            if (currentCircleActive && isPlaying)
            {
                MissCircle();
            }

            // This pause follows hits and misses alike before the next circle spawns.
            yield return new WaitForSeconds(delayBetweenCircles);
        }

        // A fail clears isPlaying and ends the loop without this call, so completion needs every
        // circle resolved while the run is still playing.
        if (isPlaying && currentIndex >= circlesToClick)
        {
            CompleteMinigame();
        }
    }

    /// <summary>
    /// Builds the circle for positions[currentIndex] and caches its rect, image and approach ring
    /// for the timing loop and the result handlers.
    /// </summary>
    private void SpawnCurrentCircle()
    {
        Vector2 pos = positions[currentIndex];

        currentCircle = Instantiate(circlePrefab, panel);
        currentCircleRect = currentCircle.GetComponent<RectTransform>();
        currentCircleImage = currentCircle.GetComponent<Image>();
        currentCircleRect.anchoredPosition = pos;

        if (currentCircleImage != null)
        {
            currentCircleImage.color = normalCircleColor;
        }

        TMP_Text numberText = currentCircle.GetComponentInChildren<TMP_Text>();
        if (numberText != null)
        {
            // The label shows a 1-based number.
            numberText.text = (currentIndex + 1).ToString();
        }

        Transform approach = currentCircle.transform.Find("ApproachCircle");
        if (approach != null)
        {
            currentApproachRect = approach.GetComponent<RectTransform>();

            Image approachImage = approach.GetComponent<Image>();
            if (approachImage != null)
            {
                // The ring starts larger than the circle; with raycasts off it cannot take clicks
                // meant for the button.
                approachImage.raycastTarget = false;
            }

            currentApproachRect.localScale = Vector3.one * approachStartScale;
        }
        else
        {
            currentApproachRect = null;
            Debug.LogWarning("В prefab KnotCircle нет дочернего объекта ApproachCircle");
        }

        // Clearing first keeps a single handler on the fresh instance.
        currentCircle.onClick.RemoveAllListeners();
        currentCircle.onClick.AddListener(OnCurrentCircleClicked);
    }

    private void OnCurrentCircleClicked()
    {
        // Clicks after a result, after the run ends or while rope grows do nothing.
        if (!isPlaying || !currentCircleActive || ropeIsAnimating)
        {
            return;
        }

        // Distance from the ideal moment, early or late. With approachTime 1.4 and the default
        // windows, a click at 1.5 s gives 0.1 (Perfect), 1.2 s gives 0.2 (Good), 1.0 s gives 0.4
        // (Bad, since the test is <=) and 0.9 s gives 0.5 (Too Early).
        float diff = Mathf.Abs(circleTimer - approachTime);

        if (diff <= hitWindowPerfect)
        {
            HitCircle("Perfect", perfectScore, perfectColor);
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlayPerfect();
        }
        else if (diff <= hitWindowGood)
        {
            HitCircle("Good", goodScore, goodColor);
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlayGood();
        }
        else if (diff <= hitWindowBad)
        {
            HitCircle("Bad", badScore, badColor);
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlayBad();
        }
        else
        {
            // A click outside the Bad window scores nothing, adds missPenalty and draws no rope,
            // but it still advances to the next circle through HitCircle.
            HitCircle("Too Early", 0, missColor);
            mistakes += missPenalty;
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlayMiss();
        }

        // This is checked after HitCircle, so currentIndex has already advanced by the time the
        // run fails.
        if (mistakes >= maxMistakes)
        {
            FailMinigame("Слишком много ошибок");
        }
    }

    /// <summary>
    /// Shared by every graded click, including the zero-score one.
    /// </summary>
    private void HitCircle(string result, int addScore, Color color)
    {
        currentCircleActive = false;
        score += addScore;

        if (resultText != null)
        {
            resultText.text = result;
            resultText.color = color;
        }

        if (currentCircleImage != null)
        {
            currentCircleImage.color = color;
        }

        Vector2 currentPos = positions[currentIndex];

        // Rope is drawn from the previous successful hit, so the first successful circle only
        // records its position.
        if (addScore > 0)
        {
            if (successfulHitPositions.Count > 0)
            {
                Vector2 previousPos = successfulHitPositions[successfulHitPositions.Count - 1];
                StartCoroutine(CreateRopeSegmentAnimated(previousPos, currentPos));
            }

            successfulHitPositions.Add(currentPos);
        }

        // The 0.15 s delay lets the result color show before the circle is destroyed.
        StartCoroutine(RemoveCircleAfterDelay(0.15f));

        currentIndex++;
    }

    /// <summary>
    /// Called only from the spawn loop, when a circle's time runs out.
    /// </summary>
    private void MissCircle()
    {
        currentCircleActive = false;
        mistakes += missPenalty;

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayMiss();

        if (resultText != null)
        {
            resultText.text = "Miss";
            resultText.color = missColor;
        }

        if (currentCircleImage != null)
        {
            currentCircleImage.color = missColor;
        }

        StartCoroutine(RemoveCircleAfterDelay(0.15f));

        currentIndex++;

        if (mistakes >= maxMistakes)
        {
            FailMinigame("Слишком много ошибок");
        }
    }

    private IEnumerator RemoveCircleAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The spawn loop waits delayBetweenCircles (0.25 by default) before the next circle, which
        // must stay above this 0.15 delay or the new circle gets destroyed instead.
        if (currentCircle != null)
        {
            Destroy(currentCircle.gameObject);
        }

        currentCircle = null;
        currentCircleRect = null;
        currentApproachRect = null;
        currentCircleImage = null;
    }

    /// <summary>
    /// Grows an image from one hit position to the next. The pivot sits on the left edge at from,
    /// so widening sizeDelta.x extends the segment toward to once it is rotated by the direction's
    /// angle. Example: from (0,0) to (300,400) gives length 500 and an angle of about 53.13
    /// degrees, reached in about 0.56 s at the default 900 units per second.
    /// </summary>
    private IEnumerator CreateRopeSegmentAnimated(Vector2 from, Vector2 to)
    {
        ropeIsAnimating = true;

        Image segment = Instantiate(ropeSegmentPrefab, panel);
        segment.raycastTarget = false;
        ropeSegments.Add(segment);

        RectTransform rect = segment.GetComponent<RectTransform>();

        Vector2 direction = to - from;
        float targetDistance = direction.magnitude;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        rect.pivot = new Vector2(0f, 0.5f);
        rect.anchoredPosition = from;
        rect.localRotation = Quaternion.Euler(0f, 0f, angle);
        rect.sizeDelta = new Vector2(0f, ropeThickness);

        float currentLength = 0f;

        while (currentLength < targetDistance)
        {
            currentLength += ropeGrowSpeed * Time.deltaTime;
            // Min makes the final frame end at exactly the target length.
            currentLength = Mathf.Min(currentLength, targetDistance);
            rect.sizeDelta = new Vector2(currentLength, ropeThickness);
            yield return null;
        }

        ropeIsAnimating = false;
    }

    /// <summary>
    /// Called only at the end of SpawnCircleSequence, while isPlaying is still true.
    /// </summary>
    private void CompleteMinigame()
    {
        // Clearing isPlaying first stops Update's timer, so the time limit cannot fail a finished
        // knot during the 1.2 s before hiding.
        isPlaying = false;

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayKnotComplete();

        if (resultText != null)
        {
            resultText.text = "Узел завязан!";
            resultText.color = perfectColor;
        }

        if (currentPoint != null)
        {
            currentPoint.CompletePoint();
        }

        if (shipHealth != null)
        {
            shipHealth.RepairShip(repairAmount);
        }

        if (playerProgress != null)
        {
            playerProgress.AddCoins(rewardCoins);
        }

        // HideMinigame runs after 1.2 s, leaving the result text on screen until then.
        Invoke(nameof(HideMinigame), 1.2f);
    }

    /// <summary>
    /// The isPlaying guard keeps the timer, a click and a miss from failing the same run twice.
    /// </summary>
    private void FailMinigame(string reason)
    {
        if (!isPlaying)
        {
            return;
        }

        isPlaying = false;

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayKnotFail();

        if (resultText != null)
        {
            resultText.text = "Провал: " + reason;
            resultText.color = missColor;
        }

        Invoke(nameof(HideMinigame), 1.2f);
    }

    /// <summary>
    /// Tear-down shared by success and failure; the cursor is left unlocked.
    /// </summary>
    private void HideMinigame()
    {
        ClearMinigame();

        if (playerMovementScript != null)
        {
            playerMovementScript.enabled = true;
        }

        if (cameraLookScript != null)
        {
            cameraLookScript.enabled = true;
        }

        gameObject.SetActive(false);
    }

    private void ClearMinigame()
    {
        // Stops the spawn loop, pending circle removals and rope growth in one call, which is why
        // ropeIsAnimating is reset by hand below.
        StopAllCoroutines();

        if (currentCircle != null)
        {
            Destroy(currentCircle.gameObject);
        }

        foreach (Image segment in ropeSegments)
        {
            if (segment != null)
            {
                Destroy(segment.gameObject);
            }
        }

        ropeSegments.Clear();
        positions.Clear();
        successfulHitPositions.Clear();

        currentCircle = null;
        currentCircleRect = null;
        currentApproachRect = null;
        currentCircleImage = null;
        currentCircleActive = false;
        ropeIsAnimating = false;
    }
}
