/*
 * Runs the main menu: keeps at most one of four panels visible, loads the game scene by name,
 * quits the application, and stores music and effects volumes in PlayerPrefs. The volumes are also
 * passed to the GameAudioManager singleton when one exists. Start shows the main panel, frees the
 * cursor and restores the saved volumes into the sliders and the audio manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuManager : MonoBehaviour
{
    [Header("Scene Names")]
    public string gameSceneName = "GameScene";

    [Header("Panels")]
    public GameObject mainMenuPanel;
    public GameObject shopPanel;
    public GameObject settingsPanel;
    public GameObject aboutPanel;

    [Header("Audio Settings")]
    public Slider musicSlider;
    public Slider sfxSlider;

    private void Start()
    {
        ShowMainMenu();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        LoadAudioSettings();
    }

    public void PlayGame()
    {
        SceneManager.LoadScene(gameSceneName);
    }

    public void OpenShop()
    {
        ShowOnlyPanel(shopPanel);
    }

    public void OpenSettings()
    {
        ShowOnlyPanel(settingsPanel);
    }

    public void OpenAbout()
    {
        ShowOnlyPanel(aboutPanel);
    }

    public void ShowMainMenu()
    {
        ShowOnlyPanel(mainMenuPanel);
    }

    public void ExitGame()
    {
        Debug.Log("Exit Game");
        Application.Quit();
    }

    /// <summary>
    /// Hides all four panels and then shows the requested one; passing null leaves them all hidden.
    /// </summary>
    private void ShowOnlyPanel(GameObject panelToShow)
    {
        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(false);
        }

        if (shopPanel != null)
        {
            shopPanel.SetActive(false);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        if (aboutPanel != null)
        {
            aboutPanel.SetActive(false);
        }

        if (panelToShow != null)
        {
            panelToShow.SetActive(true);
        }
    }

    /// <summary>
    /// The music slider drives ambience too, so both keys and both manager volumes get the same
    /// value.
    /// </summary>
    public void SetMusicVolume(float value)
    {
        PlayerPrefs.SetFloat("MusicVolume", value);
        PlayerPrefs.SetFloat("AmbienceVolume", value);
        PlayerPrefs.Save();

        if (GameAudioManager.Instance != null)
        {
            GameAudioManager.Instance.musicVolume = value;
            GameAudioManager.Instance.ambienceVolume = value;
            GameAudioManager.Instance.ApplyAudioSettings();
        }
    }

    public void SetSfxVolume(float value)
    {
        PlayerPrefs.SetFloat("SfxVolume", value);
        PlayerPrefs.Save();

        if (GameAudioManager.Instance != null)
        {
            GameAudioManager.Instance.masterSfxVolume = value;
            GameAudioManager.Instance.ApplyAudioSettings();
        }
    }

    private void LoadAudioSettings()
    {
        float musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.35f);
        float sfxVolume = PlayerPrefs.GetFloat("SfxVolume", 1f);

        // The slider values are set before the listeners are attached, so the explicit calls below
        // are what push the loaded values to PlayerPrefs and the audio manager. With nothing
        // saved, music goes to 0.35 and effects to 1.
        if (musicSlider != null)
        {
            musicSlider.value = musicVolume;
            // Clearing first stops listeners from stacking up.
            musicSlider.onValueChanged.RemoveAllListeners();
            musicSlider.onValueChanged.AddListener(SetMusicVolume);
        }

        if (sfxSlider != null)
        {
            sfxSlider.value = sfxVolume;
            sfxSlider.onValueChanged.RemoveAllListeners();
            sfxSlider.onValueChanged.AddListener(SetSfxVolume);
        }

        SetMusicVolume(musicVolume);
        SetSfxVolume(sfxVolume);
    }
}
