/*
 * Escape loads the named main menu scene after restoring normal time scale and an unlocked,
 * visible cursor, so neither a pause nor a captured mouse carries over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameEscMenuReturn : MonoBehaviour
{
    [Header("Scene Names")]
    public string mainMenuSceneName = "MainMenu";

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ReturnToMainMenu();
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
