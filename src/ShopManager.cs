/*
 * Spends saved coins on three upgrade levels, each with a price and a cap. Coins live in a field
 * loaded from PlayerPrefs on Start, while levels are read from PlayerPrefs on every call, so the
 * three getters always reflect the last saved purchase. A purchase first checks coins and cap,
 * then writes coins and the new level, saves, refreshes the text and plays the buy sound. A
 * refused purchase changes nothing and only plays the error sound, if an audio manager exists.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The main menu's shop: spends coins on the hull, protection and knot-reward upgrades and saves
/// their levels to PlayerPrefs, where the game scene reads them.
/// </summary>
public class ShopManager : MonoBehaviour
{
    public static ShopManager Instance;

    public int coins;

    [Header("Hull")]
    public int hullPrice = 50;
    public int maxHullLevel = 4;

    [Header("Protection")]
    public int protectionPrice = 60;
    // Kept under 10 so that damage never falls to nothing.
    [Range(0, 9)] public int maxProtectionLevel = 5;

    [Header("Knot Reward")]
    public int knotRewardPrice = 40;
    public int maxKnotRewardLevel = 4;

    [Header("UI")]
    public TMP_Text shopText;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        coins = PlayerPrefs.GetInt("Coins", 0);
        UpdateUI();
    }

    public int GetBonusMaxHealth()
    {
        // Each hull level adds 25, so level 2 gives 50.
        return PlayerPrefs.GetInt("HullLevel", 0) * 25;
    }

    public float GetDamageMultiplier()
    {
        // Each protection level removes a tenth: level 5 gives 0.5, and level 9 gives 0.1.
        return 1f - PlayerPrefs.GetInt("ProtectionLevel", 0) * 0.1f;
    }

    public int GetKnotBonusCoins()
    {
        // Each knot-reward level adds 5 coins, so level 4 gives 20.
        return PlayerPrefs.GetInt("KnotRewardLevel", 0) * 5;
    }

    public void BuyHull()
    {
        BuyUpgrade("HullLevel", hullPrice, maxHullLevel);
    }

    public void BuyProtection()
    {
        BuyUpgrade("ProtectionLevel", protectionPrice, maxProtectionLevel);
    }

    public void BuyKnotReward()
    {
        BuyUpgrade("KnotRewardLevel", knotRewardPrice, maxKnotRewardLevel);
    }

    private void BuyUpgrade(string levelKey, int price, int maxLevel)
    {
        int level = PlayerPrefs.GetInt(levelKey, 0);

        // Exact coins are enough: 40 coins buy a knot reward priced at 40 and leave 0, while a
        // level already at its cap is refused however many coins remain.
        if (coins < price || level >= maxLevel)
        {
            if (GameAudioManager.Instance != null)
                GameAudioManager.Instance.PlayShopError();

            return;
        }

        coins -= price;
        // Coins and the level are written together before Save, so both persist for the game scene
        // to read.
        PlayerPrefs.SetInt("Coins", coins);
        PlayerPrefs.SetInt(levelKey, level + 1);
        PlayerPrefs.Save();

        UpdateUI();

        if (GameAudioManager.Instance != null)
            GameAudioManager.Instance.PlayShopBuy();
    }

    private void UpdateUI()
    {
        if (shopText == null)
            return;

        shopText.text =
            "Монеты: " + coins + "\n" +
            "Корпус: " + PlayerPrefs.GetInt("HullLevel", 0) + "/" + maxHullLevel + " — " + hullPrice + " монет\n" +
            "Защита: " + PlayerPrefs.GetInt("ProtectionLevel", 0) + "/" + maxProtectionLevel + " — " + protectionPrice + " монет\n" +
            "Награда за узел: " + PlayerPrefs.GetInt("KnotRewardLevel", 0) + "/" + maxKnotRewardLevel + " — " + knotRewardPrice + " монет";
    }
}
