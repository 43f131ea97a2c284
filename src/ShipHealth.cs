/*
 * Tracks hull health with shop-based bonuses. Start adds bonus maximum health, DamageShip scales
 * each hit by a protection multiplier, and Update sends optional per-second decay through that
 * same path. Reaching zero sets IsGameOver, shows the game-over text and raises OnShipDestroyed.
 * After that, damage, repair and decay are all ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShipHealth : MonoBehaviour
{
    [Header("Health")]
    public float maxHealth = 100f;
    public float currentHealth = 100f;

    [Header("Passive Damage")]
    public bool decayEnabled = false;
    public float decayPerSecond = 2f;

    [Header("UI")]
    public Slider healthSlider;
    public TMP_Text healthText;
    public TMP_Text gameOverText;

    public bool IsGameOver { get; private set; } = false;

    public event System.Action OnShipDestroyed;

    private void Start()
    {
        int bonusHp = 0;

        if (ShopManager.Instance != null)
        {
            bonusHp = ShopManager.Instance.GetBonusMaxHealth();
        }
        else
        {
            int hullLevel = PlayerPrefs.GetInt("HullLevel", 0);
            // With no shop, each stored hull level adds 25: level 2 raises 100 to 150.
            bonusHp = hullLevel * 25;
        }

        // The bonus is added to the inspector value, and currentHealth always starts full.
        maxHealth += bonusHp;
        currentHealth = maxHealth;

        if (gameOverText != null)
            gameOverText.gameObject.SetActive(false);

        UpdateUI();
    }

    private void Update()
    {
        if (IsGameOver)
            return;

        if (decayEnabled)
        {
            // Decay goes through DamageShip, so protection reduces it as well; 2 per second over
            // 0.5 s is 1 before reduction.
            DamageShip(decayPerSecond * Time.deltaTime);
        }

        UpdateUI();
    }

    public void SetDecay(bool enabled)
    {
        decayEnabled = enabled;
    }

    public void DamageShip(float amount)
    {
        if (IsGameOver)
            return;

        float protectionMultiplier = 1f;

        if (ShopManager.Instance != null)
        {
            protectionMultiplier = ShopManager.Instance.GetDamageMultiplier();
        }
        else
        {
            int protectionLevel = PlayerPrefs.GetInt("ProtectionLevel", 0);
            // Each stored protection level removes 10% of damage: at level 3, a hit of 20 becomes
            // 14.
            protectionMultiplier = 1f - protectionLevel * 0.1f;
        }

        float reducedDamage = amount * protectionMultiplier;

        currentHealth -= reducedDamage;
        // The clamp keeps health within 0..maxHealth, so a hit larger than what is left ends at
        // exactly zero.
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);

        if (currentHealth <= 0f)
        {
            GameOver();
        }

        UpdateUI();
    }

    public void RepairShip(float amount)
    {
        if (IsGameOver)
            return;

        currentHealth += amount;
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        UpdateUI();
    }

    private void GameOver()
    {
        IsGameOver = true;

        if (gameOverText != null)
        {
            gameOverText.gameObject.SetActive(true);
            gameOverText.text = "Корабль разрушен";
        }

        if (OnShipDestroyed != null)
            OnShipDestroyed();
    }

    private void UpdateUI()
    {
        if (healthSlider != null)
            healthSlider.value = currentHealth / maxHealth;

        // Shown as a rounded percentage of maxHealth: 62.4 of 150 displays 42%.
        if (healthText != null)
            healthText.text = "Корабль: " + Mathf.RoundToInt(currentHealth / maxHealth * 100f) + "%";
    }
}
