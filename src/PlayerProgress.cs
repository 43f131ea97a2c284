/*
 * Keeps the coin count: loads it from PlayerPrefs on Start, saves it on every AddCoins call,
 * copies it into ShopManager and shows it in a text label.
 */
using UnityEngine;
using TMPro;

public class PlayerProgress : MonoBehaviour
{
    public int coins;
    public TMP_Text coinsText;

    private void Start()
    {
        coins = PlayerPrefs.GetInt("Coins", 0);
        UpdateUI();
    }

    public void AddCoins(int amount)
    {
        coins += amount;
        PlayerPrefs.SetInt("Coins", coins);
        PlayerPrefs.Save();

        if (ShopManager.Instance != null)
            ShopManager.Instance.coins = coins;

        UpdateUI();
    }

    private void UpdateUI()
    {
        if (coinsText != null)
            coinsText.text = "Монеты: " + coins;
    }
}
