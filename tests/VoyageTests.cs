/*
 * Plays the game scene with random events pushed out to 1000 seconds, so nothing random interferes
 * with the 180-second voyage during waits. Ship health, coins, sounds, keys and the generated
 * ocean are checked by waiting, holding and pressing through the start's commands. Each test
 * starts from its own prefs file and seed 22. Saved or PlayerPrefs calls supply values as an
 * earlier run would have.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VoyageTests : GameTest
{
    public VoyageTests() : base(22)
    {
    }

    [Fact]
    public void TheVoyageMovesTheIslandAndTheShipIconAndEndsAtTheIsland()
    {
        LoadQuietVoyage();
        LevelJourneyManager journey = Find<LevelJourneyManager>();
        JourneyProgressManager voyage = Find<JourneyProgressManager>();
        // The island starts at z 300 and ends at 40, so it moves 260 units over 180 seconds.
        // Halfway it is at 170, the slider reads 0.5 and 90 seconds are left.
        Assert.Equal(300f, journey.island.position.z, 0);

        Run("wait 90");
        Assert.Equal(170f, journey.island.position.z, 0);
        Assert.Equal(0.5f, journey.journeySlider.value, 2);
        Assert.Equal("До острова: 90 сек.", journey.journeyText.text);
        Assert.Equal(0f, voyage.shipIcon.position.x, 0);

        // At 180 seconds the win shows the result text, swaps to the island camera, stops player
        // movement and opens the level-complete panel.
        Run("wait 90");
        Assert.Equal(40f, journey.island.position.z, 3);
        Assert.Equal("УРОВЕНЬ ПРОЙДЕН!\nОстров достигнут!", journey.levelResultText.text);
        Assert.True(journey.islandWinCamera.gameObject.activeSelf);
        Assert.False(journey.normalCameras[0].gameObject.activeSelf);
        Assert.False(journey.playerMovementScript.enabled);
        Assert.True(voyage.levelCompletePanel.activeSelf);

        Run("click ReturnToMenu");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AtZeroTheShipIsDestroyedTheLevelLostAndTheCountdownStopped()
    {
        LoadQuietVoyage();
        ShipHealth ship = Find<ShipHealth>();
        LevelJourneyManager journey = Find<LevelJourneyManager>();

        // On a fresh ship, 60 damage and 20 repair leave 60, which the health text shows as a
        // percent after a short wait.
        ship.DamageShip(60f);
        ship.RepairShip(20f);
        Run("wait 0.1");
        Assert.Equal("Корабль: 60%", ship.healthText.text);

        // Repair after reaching zero does not revive the ship. Losing sets both loss texts and
        // stops movement.
        ship.DamageShip(1000f);
        ship.RepairShip(50f);
        Assert.Equal(0f, ship.currentHealth);
        Assert.Equal("Корабль разрушен", ship.gameOverText.text);
        Assert.Equal("КОРАБЛЬ РАЗРУШЕН!\nКонец игры", journey.levelResultText.text);
        Assert.False(journey.playerMovementScript.enabled);

        // The countdown text must stay the same over 181 more seconds and neither win flag may be
        // set, so a lost level is never also won.
        string countdown = journey.journeyText.text;
        Run("wait 181");
        Assert.Equal(countdown, journey.journeyText.text);
        Assert.False(journey.levelFinished);
        Assert.False(Find<JourneyProgressManager>().journeyFinished);
    }

    [Fact]
    public void ProtectionReducesEveryHitAndTheDecayAndTheHullAddsMaxHealth()
    {
        // Hull level 2 gives 150 max health. Protection level 3 cuts each loss by 30 percent, so
        // 15 becomes 10.5, leaving 139.5. One second of decay at 1 per second then takes 0.7,
        // leaving 138.8.
        Saved(("HullLevel", 2), ("ProtectionLevel", 3));
        LoadQuietVoyage();
        ShipHealth ship = Find<ShipHealth>();
        Assert.Equal(150f, ship.currentHealth);

        ship.DamageShip(15f);
        Assert.Equal(139.5f, ship.currentHealth, 3);

        ship.decayPerSecond = 1f;
        ship.SetDecay(true);
        Run("wait 1");
        Assert.Equal(138.8f, ship.currentHealth, 2);

        // Repair stops at max health.
        ship.RepairShip(100f);
        Assert.Equal(150f, ship.currentHealth);
    }

    [Fact]
    public void AShipDestroyedAfterTheWinDoesNotLoseTheLevel()
    {
        LoadQuietVoyage();
        // 180.1 seconds passes the win, so the later destruction must leave the level won.
        Run("wait 180.1");
        Find<ShipHealth>().DamageShip(1000f);

        LevelJourneyManager journey = Find<LevelJourneyManager>();
        Assert.False(journey.levelFailed);
        Assert.StartsWith("УРОВЕНЬ ПРОЙДЕН!", journey.levelResultText.text);
    }

    [Fact]
    public void CoinsAreShownAndSurviveARestart()
    {
        LoadQuietVoyage();
        Find<PlayerProgress>().AddCoins(35);
        Assert.Equal("Монеты: 35", Find<PlayerProgress>().coinsText.text);

        // The 35 coins added in the first load must come back from the saved file in the second.
        ReadSavedPrefs();
        LoadQuietVoyage();
        Assert.Equal("Монеты: 35", Find<PlayerProgress>().coinsText.text);
    }

    [Fact]
    public void AmbienceMusicCreaksFootstepsAndDebugKeysPlayAtTheStoredVolumes()
    {
        // The volumes stored before loading are the ones the scene starts its looping ambience and
        // music with.
        PlayerPrefs.SetFloat("MusicVolume", 0.2f);
        PlayerPrefs.SetFloat("AmbienceVolume", 0.2f);
        PlayerPrefs.SetFloat("SfxVolume", 0.5f);
        LoadQuietVoyage();
        string started = Printed();
        Assert.Contains("[sound] stormAmbienceClip at 0.20, looping", started);
        Assert.Contains("[sound] musicClip at 0.20, looping", started);

        // No creak is printed within 3.9 seconds, but one is by 9.1 seconds.
        Run("wait 3.9");
        Assert.DoesNotContain("shipCreakClips", Printed());
        Run("wait 5.2");
        Assert.Contains("shipCreakClips", Printed());

        // Holding W for one second prints exactly three footsteps.
        Run("hold W 1");
        Assert.Equal(3, Regex.Matches(Printed(), "deckFootstepClips").Count);

        // Between them, the P and O presses print the alarm at 0.40 and a footstep.
        Run("press P", "press O");
        string keys = Printed();
        Assert.Contains("[sound] eventAlarmClip at 0.40", keys);
        Assert.Contains("deckFootstepClips", keys);
    }

    [Fact]
    public void EscapeReturnsToTheMenuWithTimeAndCursorRestored()
    {
        LoadQuietVoyage();
        // Time scale and cursor lock are changed first, so Escape's restoring of both can be seen.
        Time.timeScale = 0.5f;
        Cursor.lockState = CursorLockMode.Locked;

        Run("press Escape");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }

    [Fact]
    public void TheOceanIsAGeneratedGrid()
    {
        LoadQuietVoyage();
        Mesh mesh = Find<Ocean>().GetComponent<MeshFilter>().mesh;

        // 2601 vertices form a 51 by 51 grid from -25 to 25, one unit apart. The first quad's two
        // triangles step by a row stride of 51, and 50 by 50 quads times 2 triangles times 3
        // indices gives 15000.
        Assert.Equal(2601, mesh.vertexCount);
        Assert.Equal(new Vector3(-25f, 0f, -25f), mesh.vertices[0]);
        Assert.Equal(new Vector3(25f, 0f, 25f), mesh.vertices[2600]);
        Assert.Equal(new[] { 0, 51, 1, 1, 51, 52 }, mesh.triangles[..6]);
        Assert.Equal(15000, mesh.triangles.Length);
    }
}
