/*
 * Drives the main menu with clicks and slides through the start's commands. It checks which panels
 * are shown, which sounds are printed, and the volumes, coins and upgrade levels saved to
 * PlayerPrefs. ReadSavedPrefs then rereads the saved file as a new start would, and the tests
 * check what the menu or game scene reads from it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    public MenuTests() : base(11)
    {
    }

    [Fact]
    public void MenuButtonsShowTheirPanelsPlayLoadsTheGameAndExitQuits()
    {
        Load("MainMenu");
        MainMenuManager menu = Find<MainMenuManager>();

        // Each pair ties a button to the panel it opens, and Back must bring the main panel back
        // before the next pass. The six hover-and-click pairs counted below are for Shop, Settings
        // and About and the three Back clicks.
        foreach ((string button, GameObject panel) in new[] { ("Shop", menu.shopPanel), ("Settings", menu.settingsPanel), ("About", menu.aboutPanel) })
        {
            Run("click " + button);
            Assert.True(panel.activeSelf);
            Assert.False(menu.mainMenuPanel.activeSelf);
            Run("click Back");
            Assert.False(panel.activeSelf);
            Assert.True(menu.mainMenuPanel.activeSelf);
        }

        // Each button's hover sound, as the pointer comes onto it, then its click sound.
        Assert.Equal(6, Printed().Split("[sound] buttonHoverClip at 0.35\n[sound] buttonClickClip at 0.50\n").Length - 1);
        Run("click Play");
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.NotNull(Find<LevelJourneyManager>());

        Load("MainMenu");
        Run("click Exit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void VolumeSlidersApplyAtOnceAndAreRestoredAtTheNextStart()
    {
        Load("MainMenu");
        // The music slider sets both the music and ambience sources, so both read 0.2, while the
        // effects slider sets only the effects source.
        Run("click Settings", "slide MusicSlider 0.2", "slide SfxSlider 0.5");

        GameAudioManager audio = GameAudioManager.Instance;
        Assert.Equal(0.2f, audio.musicSource.volume);
        Assert.Equal(0.2f, audio.ambienceSource.volume);
        Assert.Equal(0.5f, audio.sfxSource.volume);

        // After the file is reread, the sliders and the music started by the menu must come back
        // at the saved volumes.
        ReadSavedPrefs();
        Load("MainMenu");
        MainMenuManager menu = Find<MainMenuManager>();
        Assert.Equal(0.2f, menu.musicSlider.value);
        Assert.Equal(0.5f, menu.sfxSlider.value);
        Assert.Contains("[sound] musicClip at 0.20, looping", Printed());
    }

    [Fact]
    public void CoinsBuyEachUpgradeAndTheGameSceneReadsTheLevels()
    {
        Saved(("Coins", 200));
        Load("MainMenu");
        Run("click Shop", "click BuyHull", "click BuyProtection", "click BuyKnotReward");

        ShopManager shop = Find<ShopManager>();
        // Three buys cost 150 of the 200 saved coins, leaving 50, and the hull shows level 1 of 4.
        Assert.Equal(50, shop.coins);
        Assert.Contains("Монеты: 50", shop.shopText.text);
        Assert.Contains("Корпус: 1/4", shop.shopText.text);
        Assert.Equal(3, Printed().Split("[sound] shopBuyClip").Length - 1);

        // Rereading before Play means the game scene takes its levels and coins from the saved
        // file.
        ReadSavedPrefs();
        Run("click Back", "click Play");
        ShipHealth ship = Find<ShipHealth>();
        // Hull level 1 gives 125 max health. Protection level 1 turns a 10 hit into 9 lost,
        // leaving 116.
        Assert.Equal(125f, ship.maxHealth);
        ship.DamageShip(10f);
        Assert.Equal(116f, ship.currentHealth, 3);
        Assert.Equal(50, Find<PlayerProgress>().coins);
    }

    [Fact]
    public void ShopRefusesShortCoinsAndTheTopLevel()
    {
        // Protection already at 5 is refused as the top level. Of the three hull buys, the first
        // two spend all 100 coins and the third is refused for short coins, as the saved values
        // show.
        Saved(("Coins", 100), ("ProtectionLevel", 5));
        Load("MainMenu");
        Run("click Shop", "click BuyProtection");
        Assert.Contains("[sound] shopErrorClip", Printed());

        Run("click BuyHull", "click BuyHull", "click BuyHull");
        Assert.Contains("[sound] shopErrorClip", Printed());

        ReadSavedPrefs();
        Assert.Equal(0, PlayerPrefs.GetInt("Coins"));
        Assert.Equal(2, PlayerPrefs.GetInt("HullLevel"));
        Assert.Equal(5, PlayerPrefs.GetInt("ProtectionLevel"));
    }
}
