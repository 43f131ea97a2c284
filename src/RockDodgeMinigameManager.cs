/*
 * Runs a timed rock-dodging round at the ship's helm. StartMinigame moves the player to the helm,
 * turns off their control scripts, switches to a rear camera and tells the ship event manager that
 * the round began. Update then counts down, turns steering input into a clamped offset and spawns
 * rock obstacles on an interval. A rock that reaches the hit point is judged by ResolveRockAtShip
 * from its sideways distance to that point. When time runs out the round pays coins and reports
 * completion, then 1.5 seconds later clears rocks and restores camera, control and cursor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RockDodgeMinigameManager : MonoBehaviour
{
    [Header("Rock Event Time")]
    public float minigameDuration = 25f;

    [Header("State")]
    public bool isPlaying = false;

    [Header("Event System")]
    public ShipEventManager eventManager;

    [Header("Ship")]
    public ShipHealth shipHealth;
    public PlayerProgress playerProgress;

    [Header("Player")]
    public Transform player;
    public Transform helmPlayerStandPoint;

    public Behaviour playerMovementScript;
    public Behaviour cameraLookScript;

    [Header("Cameras")]
    public Camera[] normalCameras;
    public Camera shipBackCamera;

    [Header("Rock Path Points")]
    public Transform rockSpawnPoint;
    public Transform rockHitPoint;
    public Transform rockEndPoint;

    [Header("Rocks")]
    public Transform rockParent;
    public GameObject[] rockPrefabs;

    [Header("Rock Spawn")]
    public float spawnInterval = 1.2f;
    public float baseXRange = 5f;

    [Header("Rock Movement")]
    public float rockSpeed = 10f;

    /// <summary>
    /// Seconds left in the round, held within 0..minigameDuration by HandleTimer and shown by the
    /// slider and text.
    /// </summary>
    public float remainingTime;

    [Header("Steering")]
    public float worldOffsetX = 0f;
    public float maxWorldOffsetX = 4f;
    public float steerSpeed = 5f;

    [Header("Hit Settings")]
    public float hitRadiusX = 2.5f;
    public float damagePerHit = 15f;

    [Header("Effects")]
    public ParticleSystem splashEffect;
    public CameraTiltEffect cameraTiltEffect;
    public DangerWarningUI dangerWarningUI;

    [Header("Rewards")]
    public int rewardCoins = 15;

    [Header("UI")]
    public GameObject dodgePanel;
    public TMP_Text infoText;
    public Slider timeSlider;
    public TMP_Text finishText;

    private float spawnTimer;
    /// <summary>
    /// Rocks spawned and not yet destroyed by a hit or cleared; ClearRocks destroys whatever is
    /// left.
    /// </summary>
    private readonly List<MovingRockObstacle> activeRocks = new List<MovingRockObstacle>();

    public Vector3 RockPathStart => rockSpawnPoint.position;
    public Vector3 RockPathHit => rockHitPoint.position;
    public Vector3 RockPathEnd => rockEndPoint.position;

    /// <summary>
    /// Unit direction from the spawn point to the end point, flattened so a height difference
    /// cannot tilt it. For example, start (0,0,0) and end (0,3,4) give (0,0,1); points that
    /// coincide horizontally give the zero vector.
    /// </summary>
    public Vector3 RockPathDirection
    {
        get
        {
            Vector3 dir = RockPathEnd - RockPathStart;
            dir.y = 0f;
            return dir.normalized;
        }
    }
    /// <summary>
    /// Sideways axis for hit checks: the spawn point's local right, or world right when no spawn
    /// point is set.
    /// </summary>
    public Vector3 RockSideDirection
    {
        get
        {
            if (rockSpawnPoint != null)
                return rockSpawnPoint.right.normalized;

            return Vector3.right;
        }
    }

    /// <summary>
    /// Height is dropped before measuring, so spawn (0,5,0) and hit (3,0,4) are 5 apart.
    /// </summary>
    public float DistanceSpawnToHit
    {
        get
        {
            Vector3 a = RockPathStart;
            Vector3 b = RockPathHit;
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }
    }

    public float DistanceSpawnToEnd
    {
        get
        {
            Vector3 a = RockPathStart;
            Vector3 b = RockPathEnd;
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }
    }

    /// <summary>
    /// Hides the round's panel, finish text and rear camera so the scene begins in the normal view.
    /// </summary>
    private void Start()
    {
        if (dodgePanel != null)
            dodgePanel.SetActive(false);

        if (finishText != null)
            finishText.gameObject.SetActive(false);

        if (shipBackCamera != null)
            shipBackCamera.gameObject.SetActive(false);
    }

    private void Update()
    {
        // A destroyed ship stops the round and its rocks where they stand: no reward and no
        // return of control.
        if (shipHealth != null && shipHealth.IsGameOver)
            isPlaying = false;

        if (!isPlaying)
            return;

        HandleTimer();

        // Completion in HandleTimer ends the round, so no steering or new rock follows it.
        if (isPlaying)
        {
            HandleSteering();
            HandleRockSpawning();
        }

        UpdateUI();
    }

    /// <summary>
    /// Ignored while a round runs. All three path points are required because spawning, hit checks
    /// and the path properties read them. Without them the call logs an error and changes nothing.
    /// </summary>
    public void StartMinigame()
    {
        if (isPlaying)
            return;

        if (rockSpawnPoint == null || rockHitPoint == null || rockEndPoint == null)
        {
            Debug.LogError("Не назначены RockSpawnPoint / RockHitPoint / RockEndPoint.");
            return;
        }

        isPlaying = true;
        remainingTime = minigameDuration;
        // A zero spawn timer makes the first rock appear on the first played frame.
        spawnTimer = 0f;
        worldOffsetX = 0f;

        if (eventManager != null)
            eventManager.OnRockMinigameStarted();

        if (dodgePanel != null)
            dodgePanel.SetActive(true);

        if (finishText != null)
            finishText.gameObject.SetActive(false);

        MovePlayerToHelmPoint();
        DisablePlayerControl();
        SwitchToShipBackCamera();

        // Destroys any rocks still listed from an earlier round before new ones spawn.
        ClearRocks();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void HandleTimer()
    {
        remainingTime -= Time.deltaTime;
        // The clamp stops the countdown at zero for the slider and text. For example, 0.01 left
        // minus a 0.02 frame gives 0, which completes the round.
        remainingTime = Mathf.Clamp(remainingTime, 0f, minigameDuration);

        if (remainingTime <= 0f)
        {
            CompleteRockEvent();
        }
    }

    private void HandleSteering()
    {
        float horizontal = Input.GetAxisRaw("Horizontal");

        // Subtracting means positive input moves the offset negative. With input 1, steerSpeed 5
        // and a 0.02 s frame, the offset moves by -0.1 and stops at -maxWorldOffsetX.
        worldOffsetX -= horizontal * steerSpeed * Time.deltaTime;
        worldOffsetX = Mathf.Clamp(worldOffsetX, -maxWorldOffsetX, maxWorldOffsetX);

        // The steering sound is requested on every frame the axis is held past the 0.1 dead zone.
        if (Mathf.Abs(horizontal) > 0.1f)
        {
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlaySteering();
        }
    }

    private void HandleRockSpawning()
    {
        spawnTimer -= Time.deltaTime;

        if (spawnTimer <= 0f)
        {
            SpawnRock();
            // Resetting after each spawn spaces rocks spawnInterval apart: at 1.2 s, spawns come
            // at 0, 1.2 … 24.0, about 21 in a 25 s round.
            spawnTimer = spawnInterval;
        }
    }

    private void SpawnRock()
    {
        if (rockPrefabs == null || rockPrefabs.Length == 0)
        {
            Debug.LogWarning("Rock prefabs are not assigned.");
            return;
        }

        GameObject prefab = rockPrefabs[Random.Range(0, rockPrefabs.Length)];
        GameObject rockObj = Instantiate(prefab, rockSpawnPoint.position, Quaternion.identity, rockParent);

        MovingRockObstacle rock = rockObj.GetComponent<MovingRockObstacle>();
        // A prefab without the obstacle component gets one added, so every spawned rock can be
        // initialised and listed.
        if (rock == null)
            rock = rockObj.AddComponent<MovingRockObstacle>();

        // Random sideways start offset between -baseXRange and baseXRange, passed to the rock in
        // Init and used to pick the warning text.
        float baseOffset = Random.Range(-baseXRange, baseXRange);

        rock.Init(this, baseOffset, rockSpeed);
        activeRocks.Add(rock);

        ShowRockWarning(baseOffset);
    }

    private void ShowRockWarning(float baseOffset)
    {
        if (dangerWarningUI == null)
            return;

        // With hitRadiusX 2.5, an offset of -1 shows the straight-ahead warning, -3 the left
        // warning and 3 the right warning.
        if (Mathf.Abs(baseOffset) <= hitRadiusX)
        {
            dangerWarningUI.ShowWarning("СКАЛА ПО КУРСУ!");
        }
        else if (baseOffset < 0f)
        {
            dangerWarningUI.ShowWarning("СКАЛА СЛЕВА!");
        }
        else
        {
            dangerWarningUI.ShowWarning("СКАЛА СПРАВА!");
        }

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayWarning();
    }

    /// <summary>
    /// Does nothing once the round has ended. The rock's displacement from the hit point is
    /// projected onto RockSideDirection, so only sideways distance counts: with hitRadiusX 2.5, 2
    /// hits and -3.1 passes. A passing rock is not unlisted or destroyed here.
    /// </summary>
    public void ResolveRockAtShip(MovingRockObstacle rock)
    {
        if (rock == null || !isPlaying || rockHitPoint == null)
            return;

        float lateralOffset = Vector3.Dot(
            rock.transform.position - rockHitPoint.position,
            RockSideDirection
        );

        Debug.Log("Rock check. Offset: " + lateralOffset + " / Hit radius: " + hitRadiusX);

        if (Mathf.Abs(lateralOffset) <= hitRadiusX)
        {
            RockHitShip(rock);
        }
        else
        {
            RockPassedShip(rock);
        }
    }

    private void RockHitShip(MovingRockObstacle rock)
    {
        Debug.Log("ROCK HIT SHIP");

        if (shipHealth != null)
        {
            shipHealth.DamageShip(damagePerHit);
        }
        else
        {
            Debug.LogWarning("ShipHealth не назначен в RockDodgeMinigameManager");
        }

        if (splashEffect != null)
        {
            splashEffect.transform.position = rock.transform.position;
            splashEffect.Play();
        }

        if (cameraTiltEffect != null)
        {
            cameraTiltEffect.Shake();
        }

        if (GameAudioManager.Instance != null)
        {
            GameAudioManager.Instance.PlayRockHit();
            GameAudioManager.Instance.PlaySplash();
        }

        // The rock is unlisted before it is destroyed so activeRocks keeps only rocks still in
        // play.
        RemoveRockFromList(rock);

        if (rock != null)
            Destroy(rock.gameObject);
    }

    private void RockPassedShip(MovingRockObstacle rock)
    {
        Debug.Log("Rock passed ship");

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayRockPass();
    }

    /// <summary>
    /// Null is ignored, and removing a rock that is not listed has no effect.
    /// </summary>
    public void RemoveRockFromList(MovingRockObstacle rock)
    {
        if (rock != null)
            activeRocks.Remove(rock);
    }

    /// <summary>
    /// Runs once per round because isPlaying turns false first, and Update then skips HandleTimer.
    /// The reward and the event manager's notice happen at once; rocks, camera, control and cursor
    /// come back only when the Invoke fires 1.5 seconds later.
    /// </summary>
    private void CompleteRockEvent()
    {
        isPlaying = false;

        if (playerProgress != null)
            playerProgress.AddCoins(rewardCoins);

        if (finishText != null)
        {
            finishText.gameObject.SetActive(true);
            finishText.text = "Скалы пройдены!";
        }

        if (eventManager != null)
            eventManager.OnRockEventCompleted();

        Invoke(nameof(EndMinigameAndReturn), 1.5f);
    }

    private void MovePlayerToHelmPoint()
    {
        // Without a player or stand point the move is skipped, but the round still starts.
        if (player == null || helmPlayerStandPoint == null)
            return;

        // The CharacterController is switched off around the move because an enabled one can
        // override a position set directly on the transform.
        CharacterController controller = player.GetComponent<CharacterController>();
        if (controller != null)
            controller.enabled = false;

        player.position = helmPlayerStandPoint.position;
        player.rotation = helmPlayerStandPoint.rotation;

        if (controller != null)
            controller.enabled = true;
    }

    private void DisablePlayerControl()
    {
        if (playerMovementScript != null)
            playerMovementScript.enabled = false;

        if (cameraLookScript != null)
            cameraLookScript.enabled = false;
    }

    private void EnablePlayerControl()
    {
        if (playerMovementScript != null)
            playerMovementScript.enabled = true;

        if (cameraLookScript != null)
            cameraLookScript.enabled = true;
    }

    /// <summary>
    /// Turns off every listed normal camera before turning on the rear one.
    /// </summary>
    private void SwitchToShipBackCamera()
    {
        if (normalCameras != null)
        {
            foreach (Camera cam in normalCameras)
            {
                if (cam != null)
                    cam.gameObject.SetActive(false);
            }
        }

        if (shipBackCamera != null)
            shipBackCamera.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only normalCameras[0] is turned back on; any other normal cameras stay off after the round.
    /// </summary>
    private void ReturnToNormalCamera()
    {
        if (shipBackCamera != null)
            shipBackCamera.gameObject.SetActive(false);

        if (normalCameras != null && normalCameras.Length > 0 && normalCameras[0] != null)
            normalCameras[0].gameObject.SetActive(true);
    }

    /// <summary>
    /// Undoes what StartMinigame changed, apart from the player's position, and frees the cursor.
    /// </summary>
    private void EndMinigameAndReturn()
    {
        ClearRocks();

        if (dodgePanel != null)
            dodgePanel.SetActive(false);

        ReturnToNormalCamera();
        EnablePlayerControl();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void ClearRocks()
    {
        // Skips entries already destroyed, then empties the list.
        for (int i = activeRocks.Count - 1; i >= 0; i--)
        {
            if (activeRocks[i] != null)
                Destroy(activeRocks[i].gameObject);
        }

        activeRocks.Clear();
    }

    private void UpdateUI()
    {
        if (timeSlider != null)
            timeSlider.value = remainingTime / minigameDuration;

        // CeilToInt rounds up, so 0.2 seconds left shows as 1.
        if (infoText != null)
        {
            infoText.text =
                "Обходи скалы!\n" +
                "A / D — изменить курс\n" +
                "Осталось: " + Mathf.CeilToInt(remainingTime) + " сек.\n";
        }
    }
}
