/*
 * Central sound player reached through the static Instance, with one non-looping 2D source for
 * one-shot effects and two looping 2D sources for storm ambience and music. Start configures the
 * sources, loads saved volumes from PlayerPrefs, starts both loops and schedules the first ship
 * creak. Each frame Update copies the volume fields onto the sources and counts down to the next
 * creak. The named Play methods each hand one clip and its own volume to PlaySfx, which skips a
 * missing clip silently.
 */
using UnityEngine;

public class GameAudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later copies destroy their own GameObject. The field
    /// stays null until some instance has run Awake.
    /// </summary>
    public static GameAudioManager Instance;

    [Header("Sources")]
    public AudioSource sfxSource;
    public AudioSource ambienceSource;
    public AudioSource musicSource;

    [Header("Master Volumes")]
    [Range(0f, 1f)] public float masterSfxVolume = 1f;
    [Range(0f, 1f)] public float ambienceVolume = 0.45f;
    [Range(0f, 1f)] public float musicVolume = 0.35f;
    [Range(0f, 1f)] public float footstepVolume = 0.35f;
    [Range(0f, 1f)] public float creakVolume = 0.25f;

    [Header("Player Footsteps")]
    public AudioClip[] deckFootstepClips;

    [Header("Ship Creaks")]
    public AudioClip[] shipCreakClips;
    /// <summary>
    /// Bounds in seconds for the random wait between creaks.
    /// </summary>
    public float minCreakDelay = 4f;
    public float maxCreakDelay = 9f;

    [Header("Rock Dodge Sounds")]
    public AudioClip warningClip;
    public AudioClip rockHitClip;
    public AudioClip rockPassClip;
    public AudioClip steeringClip;
    public AudioClip splashClip;

    [Header("Knot Sounds")]
    public AudioClip perfectClip;
    public AudioClip goodClip;
    public AudioClip badClip;
    public AudioClip missClip;
    public AudioClip knotCompleteClip;
    public AudioClip knotFailClip;

    [Header("Event Sounds")]
    public AudioClip eventAlarmClip;
    public AudioClip rewardClip;

    [Header("UI Sounds")]
    public AudioClip buttonClickClip;
    public AudioClip buttonHoverClip;
    public AudioClip shopBuyClip;
    public AudioClip shopErrorClip;

    [Header("Music / Ambience")]
    public AudioClip stormAmbienceClip;
    public AudioClip musicClip;

    [Header("Volumes")]
    [Range(0f, 1f)] public float warningVolume = 0.8f;
    [Range(0f, 1f)] public float rockHitVolume = 0.8f;
    [Range(0f, 1f)] public float rockPassVolume = 0.45f;
    [Range(0f, 1f)] public float steeringVolume = 0.35f;
    [Range(0f, 1f)] public float splashVolume = 0.55f;

    [Range(0f, 1f)] public float perfectVolume = 0.7f;
    [Range(0f, 1f)] public float goodVolume = 0.6f;
    [Range(0f, 1f)] public float badVolume = 0.6f;
    [Range(0f, 1f)] public float missVolume = 0.6f;
    [Range(0f, 1f)] public float knotCompleteVolume = 0.8f;
    [Range(0f, 1f)] public float knotFailVolume = 0.8f;

    [Range(0f, 1f)] public float eventAlarmVolume = 0.8f;
    [Range(0f, 1f)] public float rewardVolume = 0.7f;

    [Range(0f, 1f)] public float buttonClickVolume = 0.5f;
    [Range(0f, 1f)] public float buttonHoverVolume = 0.35f;
    [Range(0f, 1f)] public float shopBuyVolume = 0.65f;
    [Range(0f, 1f)] public float shopErrorVolume = 0.65f;

    /// <summary>
    /// Time.time of the last steering sound that played, used by PlaySteering to drop calls that
    /// come too soon.
    /// </summary>
    private float lastSteeringSoundTime;
    private float creakTimer;

    void Awake()
    {
        // A second manager removes its whole GameObject, so nothing else should live on that
        // object.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    void Start()
    {
        if (sfxSource != null)
        {
            // Source settings are forced in code, so loop and playOnAwake values set in the
            // inspector do not matter; spatialBlend 0 makes each source fully 2D.
            sfxSource.playOnAwake = false;
            sfxSource.loop = false;
            sfxSource.spatialBlend = 0f;
        }

        if (ambienceSource != null)
        {
            ambienceSource.playOnAwake = false;
            ambienceSource.loop = true;
            ambienceSource.spatialBlend = 0f;
        }

        if (musicSource != null)
        {
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.spatialBlend = 0f;
        }

        // Volumes are loaded before the loops start, so StartAmbience and StartMusic apply the
        // saved levels rather than the inspector defaults.
        LoadAudioSettings();
        StartAmbience();
        StartMusic();

        creakTimer = Random.Range(minCreakDelay, maxCreakDelay);
    }

    void Update()
    {
        // Because the fields are copied onto the sources every frame, any change to them by other
        // code takes effect on the next frame without a separate call.
        ApplyAudioSettings();

        UpdateShipCreaks();

        // Debug keys
        if (Input.GetKeyDown(KeyCode.P))
        {
            PlayEventAlarm();
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            PlayDeckFootstep();
        }
    }

    public void LoadAudioSettings()
    {
        // Missing keys fall back to the same values as the field initialisers.
        masterSfxVolume = PlayerPrefs.GetFloat("SfxVolume", 1f);
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.35f);
        ambienceVolume = PlayerPrefs.GetFloat("AmbienceVolume", 0.45f);

        ApplyAudioSettings();
    }

    public void ApplyAudioSettings()
    {
        if (sfxSource != null)
        {
            sfxSource.volume = masterSfxVolume;
        }

        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }

        if (ambienceSource != null)
        {
            ambienceSource.volume = ambienceVolume;
        }
    }

    void UpdateShipCreaks()
    {
        // With no creak clips the timer is not advanced at all.
        if (shipCreakClips == null || shipCreakClips.Length == 0)
        {
            return;
        }

        creakTimer -= Time.deltaTime;

        // When the countdown passes zero a random creak plays and a new delay is drawn: with 4 and
        // 9 the next creak comes 4 to 9 seconds later.
        if (creakTimer <= 0f)
        {
            PlayRandomSfx(shipCreakClips, creakVolume);

            creakTimer = Random.Range(minCreakDelay, maxCreakDelay);
        }
    }

    public void PlaySfx(AudioClip clip, float volume = 1f)
    {
        if (clip == null)
        {
            return;
        }

        if (sfxSource == null)
        {
            Debug.LogWarning("GameAudioManager: SFX Source не назначен.");
            return;
        }

        // The master effects volume is already the source volume, which scales every one-shot, so
        // it applies once: a 0.8 clip at 0.5 master plays at 0.4 of full.
        sfxSource.PlayOneShot(clip, volume);
    }

    public void PlayRandomSfx(AudioClip[] clips, float volume = 1f)
    {
        if (clips == null || clips.Length == 0)
        {
            return;
        }

        // Integer Random.Range excludes the upper bound, so the index runs from 0 to Length-1; a
        // null entry only makes that pick silent.
        AudioClip clip = clips[Random.Range(0, clips.Length)];

        if (clip != null)
        {
            PlaySfx(clip, volume);
        }
    }

    public void StartAmbience()
    {
        // Missing source or clip skips the loop without a warning, unlike PlaySfx, which logs a
        // missing effects source.
        if (ambienceSource == null || stormAmbienceClip == null)
        {
            return;
        }

        ambienceSource.clip = stormAmbienceClip;
        ambienceSource.loop = true;
        ambienceSource.volume = ambienceVolume;
        ambienceSource.Play();
    }

    public void StartMusic()
    {
        if (musicSource == null || musicClip == null)
        {
            return;
        }

        musicSource.clip = musicClip;
        musicSource.loop = true;
        musicSource.volume = musicVolume;
        musicSource.Play();
    }

    public void StopAmbience()
    {
        if (ambienceSource != null)
        {
            ambienceSource.Stop();
        }
    }

    public void StopMusic()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    public void PlayDeckFootstep()
    {
        PlayRandomSfx(deckFootstepClips, footstepVolume);
    }

    // Rock Dodge
    public void PlayWarning()
    {
        PlaySfx(warningClip, warningVolume);
    }

    public void PlayRockHit()
    {
        PlaySfx(rockHitClip, rockHitVolume);
    }

    public void PlaySplash()
    {
        PlaySfx(splashClip, splashVolume);
    }

    public void PlayRockPass()
    {
        PlaySfx(rockPassClip, rockPassVolume);
    }

    public void PlaySteering()
    {
        // Calls within 0.35 seconds of the last played steering sound are dropped, so calling this
        // every frame yields at most one sound per 0.35 seconds.
        if (Time.time - lastSteeringSoundTime < 0.35f)
        {
            return;
        }

        lastSteeringSoundTime = Time.time;

        PlaySfx(steeringClip, steeringVolume);
    }

    // Knot
    public void PlayPerfect()
    {
        PlaySfx(perfectClip, perfectVolume);
    }

    public void PlayGood()
    {
        PlaySfx(goodClip, goodVolume);
    }

    public void PlayBad()
    {
        PlaySfx(badClip, badVolume);
    }

    public void PlayMiss()
    {
        PlaySfx(missClip, missVolume);
    }

    public void PlayKnotComplete()
    {
        PlaySfx(knotCompleteClip, knotCompleteVolume);
    }

    public void PlayKnotFail()
    {
        PlaySfx(knotFailClip, knotFailVolume);
    }

    // Events
    public void PlayEventAlarm()
    {
        PlaySfx(eventAlarmClip, eventAlarmVolume);
    }

    public void PlayReward()
    {
        PlaySfx(rewardClip, rewardVolume);
    }

    // UI
    public void PlayButtonClick()
    {
        PlaySfx(buttonClickClip, buttonClickVolume);
    }

    public void PlayButtonHover()
    {
        PlaySfx(buttonHoverClip, buttonHoverVolume);
    }

    public void PlayShopBuy()
    {
        PlaySfx(shopBuyClip, shopBuyVolume);
    }

    public void PlayShopError()
    {
        PlaySfx(shopErrorClip, shopErrorVolume);
    }
}
