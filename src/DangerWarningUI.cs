/*
 * Shows a text message for visibleTime seconds and then hides it; the text starts hidden.
 */
using UnityEngine;
using TMPro;

public class DangerWarningUI : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text warningText;

    [Header("Settings")]
    public float visibleTime = 1f;

    private float timer;

    void Start()
    {
        Hide();
    }

    void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;

            if (timer <= 0f)
            {
                Hide();
            }
        }
    }

    public void ShowWarning(string message)
    {
        if (warningText == null)
        {
            return;
        }

        warningText.gameObject.SetActive(true);
        warningText.text = message;

        // Each call restarts the full countdown, so back-to-back warnings keep the text up longer
        // instead of stacking.
        timer = visibleTime;
    }

    void Hide()
    {
        if (warningText != null)
        {
            warningText.gameObject.SetActive(false);
        }
    }
}
