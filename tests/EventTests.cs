/*
 * Tests of the ship's random events. Each one seeds UnityEngine.Random, loads GameScene and runs
 * frames until ShipEventManager starts its first event. It then drives the knot-tying or
 * rock-dodging minigame with Run commands such as "goto", "press", "wait", "click" and "hold".
 * Saved upgrade levels are set beforehand with Saved. The checks cover on-screen texts, printed
 * sound and particle lines, ship health, coins, cameras and whether player movement is enabled.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using EventType = ShipEventManager.ShipEventType;

public class EventTests : GameTest
{
    // Seeds whose first event is a broken knot, or rocks ahead.
    private const int KnotSeed = 3, RocksSeed = 1;

    public EventTests() : base(KnotSeed)
    {
    }

    // Plays the game scene until its first random event starts.
    private static ShipEventManager FirstEvent(int seed, EventType expected)
    {
        // The seed is set before the scene loads, so the seed alone decides which event comes
        // first and when it starts.
        UnityEngine.Random.InitState(seed);
        Load("GameScene");
        ShipEventManager events = Find<ShipEventManager>();
        float start = Time.time;

        // The 17-second cap ends the loop even if no event starts; the range check below then
        // fails instead of the test hanging.
        while (!events.eventActive && Time.time - start < 17f)
            Engine.Frame();

        Assert.InRange(Time.time - start, 8f, 16.1f);
        Assert.Equal(expected, events.currentEvent);
        return events;
    }

    private static KnotMinigame StartKnot(ShipEventManager events)
    {
        // Single throws unless exactly one knot point is active, so the test fails if the event
        // shows none or several.
        KnotPoint point = events.knotPoints.Single(k => k.gameObject.activeSelf);
        Run("goto " + point.name, "press E");
        return point.knotMinigame;
    }

    // Clicks each of the six circles as its ring meets it.
    private static void ClickEveryCircleOnTime()
    {
        // The waits are counted from the previous click, so the six clicks fall 1.3, 2.85, 4.4,
        // 5.95, 7.5 and 9.05 seconds after E is pressed.
        Run("wait 1.3", "click KnotCircle");

        for (int i = 1; i < 6; i++)
            Run("wait 1.55", "click KnotCircle");
    }

    [Fact]
    public void AfterARandomPauseOneEventStartsWithItsAlarmAndMessageAndTheShipDecays()
    {
        ShipEventManager events = FirstEvent(KnotSeed, EventType.KnotDamage);
        Assert.Contains("[sound] eventAlarmClip", Printed());
        Assert.Equal("ПОВРЕЖДЕНИЕ!\nПодбеги к канату и завяжи узел!", events.eventMessageText.text);
        Assert.False(events.helmPoint.gameObject.activeSelf);

        Run("wait 30");
        Assert.Equal(EventType.KnotDamage, events.currentEvent);
        // Printed only shows lines from after the previous call, so the alarm does not sound again
        // while the event lasts.
        Assert.DoesNotContain("eventAlarmClip", Printed());
        // The check rounds to whole units, so only the decay of health over the unresolved 30
        // seconds is tested, not its exact fraction.
        Assert.Equal(76f, events.shipHealth.currentHealth, 0);
    }

    [Fact]
    public void TyingTheKnotRepairsTheShipPaysCoinsWithTheBonusAndEndsTheEvent()
    {
        Saved(("KnotRewardLevel", 2));
        ShipEventManager events = FirstEvent(KnotSeed, EventType.KnotDamage);
        // Damage comes first so that the ship is below full health and the repair after the clicks
        // can show as a gain of about 20.
        events.shipHealth.DamageShip(30f);
        KnotMinigame knot = StartKnot(events);
        Assert.False(knot.playerMovementScript.enabled);

        ClickEveryCircleOnTime();

        float health = events.shipHealth.currentHealth;
        Run("wait 0.5");
        Assert.InRange(events.shipHealth.currentHealth, health + 19.5f, health + 20f);
        Assert.Equal("Узел завязан!\n+20 монет", events.eventMessageText.text);
        Assert.Equal(30, Find<PlayerProgress>().coins);
        Assert.Contains("Очки: 1800", knot.infoText.text);
        string sounds = Printed();
        Assert.Contains("[sound] knotCompleteClip at 0.80", sounds);
        Assert.DoesNotContain("knotFailClip", sounds);
        Assert.Contains(events.knotPoints, k => k.completedVisual.activeInHierarchy);

        Run("wait 2");
        Assert.False(events.eventActive);
        Assert.False(knot.gameObject.activeSelf);
        Assert.True(knot.playerMovementScript.enabled);
    }

    [Fact]
    public void KnotClicksAreJudgedByTheirTimingAndEarlyOrMissedOnesAreMistakes()
    {
        KnotMinigame knot = StartKnot(FirstEvent(KnotSeed, EventType.KnotDamage));

        // Counted from the start, the clicks fall at 1.3, 2.75, 4.06, 4.79 and 6.74 seconds. Each
        // click's result text and sound are checked against its timing.
        foreach ((string wait, string result, string sound) in new[] { ("1.3", "Perfect", "perfectClip at 0.70"), ("1.45", "Good", "goodClip at 0.60"), ("1.31", "Bad", "badClip at 0.60"), ("0.73", "Too Early", "missClip at 0.60"), ("1.95", "Bad", "badClip at 0.60") })
        {
            // Drains earlier output, so each loop checks only the sound of its own click.
            Printed();
            Run("wait " + wait, "click KnotCircle");
            Assert.Equal(result, knot.resultText.text);
            Assert.Contains("[sound] " + sound, Printed());
        }

        // With no click for 2.1 seconds, the sixth ring goes by as a Miss. Together with the Too
        // Early click that makes the two mistakes counted, while the two Bad clicks are not
        // mistakes.
        Run("wait 2.1");
        Assert.Equal("Miss", knot.resultText.text);
        Assert.Contains("[sound] missClip at 0.60", Printed());
        Assert.Contains("Ошибки: 2/5", knot.infoText.text);
        Assert.Contains("Очки: 550", knot.infoText.text);
        Assert.Equal(3, Object.FindObjectsOfType<UnityEngine.UI.Image>().Count(i => i.name.StartsWith("RopeSegment")));
    }

    [Fact]
    public void TheKnotFailsOnTooManyMistakesOrWhenTimeRunsOut()
    {
        ShipEventManager events = FirstEvent(KnotSeed, EventType.KnotDamage);
        KnotMinigame knot = StartKnot(events);

        Printed();
        // No clicks for 11 seconds, so the rings pass as misses until the mistake limit ends the
        // knot. Single then checks that the fail sound is printed once and not once per miss.
        Run("wait 11");
        Assert.Equal("Провал: Слишком много ошибок", knot.resultText.text);
        Assert.Single(Printed().Split('\n'), line => line.StartsWith("[sound] knotFailClip at 0.80"));
        Run("wait 1.5");
        Assert.False(knot.gameObject.activeSelf);
        // A failed knot leaves the event running, so the player can try again at the same point.
        Assert.Equal(EventType.KnotDamage, events.currentEvent);

        // The player still stands at the knot point, so pressing E restarts the minigame. Its new
        // one-second limit runs out within the 1.1-second wait.
        knot.totalTimeLimit = 1f;
        Run("press E", "wait 1.1");
        Assert.Equal("Провал: Время вышло", knot.resultText.text);
        // Neither failure pays coins.
        Assert.Equal(0, Find<PlayerProgress>().coins);
    }

    [Fact]
    public void ADestroyedShipStopsTheKnotAndTheRocksWithNoRewardAndNoReturnOfControl()
    {
        ShipEventManager events = FirstEvent(KnotSeed, EventType.KnotDamage);
        KnotMinigame knot = StartKnot(events);
        // The ship is destroyed before any click. The clicks that follow then yield no result
        // text, and movement stays off.
        events.shipHealth.DamageShip(1000f);
        ClickEveryCircleOnTime();

        Run("wait 2");
        Assert.Equal("", knot.resultText.text);
        Assert.False(knot.playerMovementScript.enabled);

        // A second FirstEvent reloads GameScene with the rocks seed, so the ship's health starts
        // again.
        RockDodgeMinigameManager dodge = FirstEvent(RocksSeed, EventType.RocksAhead).rockDodgeMinigame;
        Run("goto Helm", "press E");
        dodge.shipHealth.DamageShip(1000f);
        // Twenty-seven seconds covers the whole rock run, which in the helm test has finished
        // after 25 seconds.
        Run("wait 27");
        Assert.False(dodge.finishText.gameObject.activeSelf);
        Assert.False(dodge.playerMovementScript.enabled);
        Assert.Equal(0, dodge.playerProgress.coins);
    }

    [Fact]
    public void AtTheHelmRocksComeAndSteeringDodgesThemUntilTheTimerEnds()
    {
        Saved(("HullLevel", 4), ("ProtectionLevel", 5));
        ShipEventManager events = FirstEvent(RocksSeed, EventType.RocksAhead);
        Assert.Contains("[sound] eventAlarmClip", Printed());
        RockDodgeMinigameManager dodge = events.rockDodgeMinigame;

        Run("goto Helm", "press E", "wait 0.1");
        Assert.True(dodge.shipBackCamera.gameObject.activeSelf);
        Assert.False(dodge.normalCameras[0].gameObject.activeSelf);
        Assert.False(dodge.playerMovementScript.enabled);
        Assert.Equal(dodge.helmPlayerStandPoint.position, dodge.player.position);

        float x = Object.FindObjectOfType<MovingRockObstacle>().transform.position.x;
        // The expected warning follows from the first rock's x: within hitRadiusX either side it
        // is on course, a negative x is left and a positive x is right.
        string warning = Mathf.Abs(x) <= dodge.hitRadiusX ? "СКАЛА ПО КУРСУ!" : x < 0f ? "СКАЛА СЛЕВА!" : "СКАЛА СПРАВА!";
        Assert.Equal(warning, dodge.dangerWarningUI.warningText.text);

        Run("hold D 0.5");
        // Holding D lowers worldOffsetX, here to -2.5 after half a second.
        Assert.Equal(-2.5f, dodge.worldOffsetX, 2);
        Assert.Contains("[sound] steeringClip", Printed());

        Run("wait 25");
        Assert.Matches("rock(Hit|Pass)Clip", Printed());
        Assert.Equal("Скалы пройдены!", dodge.finishText.text);
        Assert.Equal("Скалы пройдены!", events.eventMessageText.text);
        Assert.Equal(15, dodge.playerProgress.coins);

        Run("wait 1.5");
        Assert.False(dodge.shipBackCamera.gameObject.activeSelf);
        Assert.True(dodge.normalCameras[0].gameObject.activeSelf);
        Assert.True(dodge.playerMovementScript.enabled);
        Assert.Empty(Object.FindObjectsOfType<MovingRockObstacle>());
    }

    [Fact]
    public void ARockHitsWithinTheHitRadiusAndPassesBeyondItAndSteeringMovesEveryRock()
    {
        RockDodgeMinigameManager dodge = FirstEvent(RocksSeed, EventType.RocksAhead).rockDodgeMinigame;
        Run("goto Helm", "press E");
        Transform camera = dodge.shipBackCamera.transform;
        Vector3 cameraPosition = camera.localPosition;
        float health = dodge.shipHealth.currentHealth;

        MovingRockObstacle Rock(float offset)
        {
            MovingRockObstacle rock = new GameObject("TestRock").AddComponent<MovingRockObstacle>();
            rock.Init(dodge, offset, 0f);
            return rock;
        }

        // Offsets 2.5 and 2.6 lie on either side of the scene's hit radius: the first costs 15
        // health, the second costs none.
        dodge.ResolveRockAtShip(Rock(2.5f));
        // A short wait lets the hit move the back camera off its resting place.
        Run("wait 0.05");
        Assert.Equal(health - 15f, dodge.shipHealth.currentHealth);
        Assert.NotEqual(cameraPosition, camera.localPosition);
        string hit = Printed();
        Assert.Contains("[particles] Splash", hit);
        Assert.Contains("[sound] rockHitClip", hit);

        MovingRockObstacle passing = Rock(2.6f);
        dodge.ResolveRockAtShip(passing);
        Assert.Equal(health - 15f, dodge.shipHealth.currentHealth);
        Assert.Contains("[sound] rockPassClip", Printed());

        Run("hold A 1");
        Assert.Equal(4f, dodge.worldOffsetX);
        // After one second of A, worldOffsetX is 4, and the passing rock sits at its own offset
        // plus the world offset: 2.6 + 4 = 6.6.
        Assert.Equal(6.6f, passing.transform.position.x, 3);
    }

    [Fact]
    public void AnIgnoredRockWarningCountsDownAndDamagesTheShip()
    {
        Saved(("ProtectionLevel", 5));
        ShipEventManager events = FirstEvent(RocksSeed, EventType.RocksAhead);

        Run("wait 5");
        // Five seconds into the alarm, the message shows 5 seconds left to reach the helm.
        Assert.Equal("ВНИМАНИЕ: СКАЛЫ!\nБеги к штурвалу!\nОсталось: 5", events.eventMessageText.text);

        Run("wait 5.1");
        // After 10.1 seconds the countdown has run out, and the ignored rocks cost health, leaving
        // 90 at ProtectionLevel 5.
        Assert.Equal(90f, events.shipHealth.currentHealth);
        Assert.Equal("Ты не успел к штурвалу!\nКорабль получил урон!", events.eventMessageText.text);

        Run("wait 2");
        // Two seconds after the damage, the event ends and the helm point is hidden again.
        Assert.False(events.eventActive);
        Assert.False(events.helmPoint.gameObject.activeSelf);
    }
}
