/*
 * Builds the main menu and the game scene in code for SceneManager, which calls the builders
 * registered here by name. Each builder creates objects, adds the game's components and fills
 * their public fields with the objects they must reference. The game scene wires ship health,
 * journey and voyage managers, the knot and rock-dodge minigames, cameras and two placeholder
 * behaviours together. Small helpers make positioned objects, UI objects, text, sliders, buttons
 * with optional sounds and blank-mesh models. The audio manager's clip fields are filled by
 * reflection, so every AudioClip field it declares gets a placeholder.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the two scenes that the game names, as their scene files would hold them: objects with
/// the game's components, their fields set as in the Inspector. Clips are blank placeholders.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        // Each name maps to its builder, which runs when that scene loads.
        SceneManager.Register("MainMenu", BuildMainMenu);
        SceneManager.Register("GameScene", BuildGameScene);
    }

    private static void BuildMainMenu()
    {
        // false leaves the clip-array fields untouched in the menu, so only the game scene gets
        // footstep and creak clips.
        GameAudioManager audio = Audio(false);
        RectTransform canvas = UI("Canvas", null);
        MainMenuManager menu = canvas.gameObject.AddComponent<MainMenuManager>();

        menu.mainMenuPanel = UI("MainMenuPanel", canvas).gameObject;
        menu.shopPanel = UI("ShopPanel", canvas).gameObject;
        menu.settingsPanel = UI("SettingsPanel", canvas).gameObject;
        menu.aboutPanel = UI("AboutPanel", canvas).gameObject;

        Transform main = menu.mainMenuPanel.transform;
        Button("Play", main, audio, menu.PlayGame);
        Button("Shop", main, audio, menu.OpenShop);
        Button("Settings", main, audio, menu.OpenSettings);
        Button("About", main, audio, menu.OpenAbout);
        Button("Exit", main, audio, menu.ExitGame);

        // The shop buttons get no audio manager, so they have neither a click nor a hover sound;
        // ShopManager plays its own buy or error sound instead.
        ShopManager shop = menu.shopPanel.AddComponent<ShopManager>();
        shop.shopText = Text("ShopText", shop.transform);
        Button("BuyHull", shop.transform, null, shop.BuyHull);
        Button("BuyProtection", shop.transform, null, shop.BuyProtection);
        Button("BuyKnotReward", shop.transform, null, shop.BuyKnotReward);

        menu.musicSlider = Slider("MusicSlider", menu.settingsPanel.transform);
        menu.sfxSlider = Slider("SfxSlider", menu.settingsPanel.transform);

        // Each of the three panels gets its own button named "Back", all leading to ShowMainMenu,
        // so the click command finds whichever one sits under an active panel.
        foreach (GameObject panel in new[] { menu.shopPanel, menu.settingsPanel, menu.aboutPanel })
            Button("Back", panel.transform, audio, menu.ShowMainMenu);
    }

    private static void BuildGameScene()
    {
        GameAudioManager audio = Audio(true);

        GameObject player = Place("Player", null, new Vector3(0f, 1f, 0f)).gameObject;
        // Commands.Goto finds the player through this tag.
        player.tag = "Player";
        player.AddComponent<CharacterController>();
        player.AddComponent<PlayerFootstepAudio>();
        // The game holds no movement or camera-look script: plain Behaviours take their places.
        Behaviour movement = player.AddComponent<Behaviour>();
        // The two placeholders have the same type and differ only in which fields hold them. Their
        // enabled flag is all the managers can switch, and Goto reads the movement one to decide
        // whether walking is allowed.
        Behaviour look = player.AddComponent<Behaviour>();

        // The camera is a child of the player, so its world position is (0, 1.6, 0): the player's
        // (0, 1, 0) plus the 0.6 offset.
        Camera mainCamera = Place("Main Camera", player.transform, new Vector3(0f, 0.6f, 0f)).gameObject.AddComponent<Camera>();
        Camera islandCamera = Place("IslandWinCamera", null, new Vector3(0f, 10f, 20f)).gameObject.AddComponent<Camera>();
        Camera backCamera = Place("ShipBackCamera", null, new Vector3(0f, 4f, -12f)).gameObject.AddComponent<Camera>();
        CameraTiltEffect tilt = backCamera.gameObject.AddComponent<CameraTiltEffect>();

        Place("Ocean", null, Vector3.zero).gameObject.AddComponent<Ocean>();
        new GameObject("EscMenu").AddComponent<GameEscMenuReturn>();
        RectTransform canvas = UI("Canvas", null);

        ShipHealth ship = new GameObject("Ship").AddComponent<ShipHealth>();
        ship.healthSlider = Slider("HealthSlider", canvas);
        ship.healthText = Text("HealthText", canvas);
        ship.gameOverText = Text("GameOverText", canvas);

        PlayerProgress progress = new GameObject("PlayerProgress").AddComponent<PlayerProgress>();
        progress.coinsText = Text("CoinsText", canvas);

        ShipEventManager events = new GameObject("ShipEventManager").AddComponent<ShipEventManager>();
        KnotMinigame knot = UI("KnotMinigame", canvas).gameObject.AddComponent<KnotMinigame>();
        RockDodgeMinigameManager dodge = new GameObject("RockDodge").AddComponent<RockDodgeMinigameManager>();

        LevelJourneyManager journey = new GameObject("LevelJourneyManager").AddComponent<LevelJourneyManager>();
        journey.shipHealth = ship;
        // The island start and finish points lie at z 300 and z 40, straight ahead of the ship at
        // the origin.
        journey.island = Place("Island", null, Vector3.zero);
        journey.islandStartPoint = Place("IslandStartPoint", null, new Vector3(0f, 0f, 300f));
        journey.islandFinishPoint = Place("IslandFinishPoint", null, new Vector3(0f, 0f, 40f));
        // Only the player's camera counts as a normal camera for both the journey and the dodge.
        journey.normalCameras = new[] { mainCamera };
        journey.islandWinCamera = islandCamera;
        journey.playerMovementScript = movement;
        journey.cameraLookScript = look;
        journey.journeySlider = Slider("JourneySlider", canvas);
        journey.journeyText = Text("JourneyText", canvas);
        journey.levelResultText = Text("LevelResultText", canvas);
        journey.shipEventManager = events;

        JourneyProgressManager voyage = new GameObject("JourneyProgressManager").AddComponent<JourneyProgressManager>();
        voyage.shipHealth = ship;
        // The icon begins on its start point, and the end point lies 800 units to the right at the
        // same height.
        voyage.shipIcon = UI("ShipIcon", canvas, new Vector2(-400f, 300f));
        voyage.shipIconStartPoint = UI("ShipIconStart", canvas, new Vector2(-400f, 300f));
        voyage.shipIconEndPoint = UI("ShipIconEnd", canvas, new Vector2(400f, 300f));
        voyage.levelCompletePanel = UI("LevelCompletePanel", canvas).gameObject;
        voyage.completeText = Text("CompleteText", voyage.levelCompletePanel.transform);
        Button("ReturnToMenu", voyage.levelCompletePanel.transform, audio, voyage.ReturnToMainMenu);
        voyage.normalCamera = mainCamera;
        voyage.islandCamera = islandCamera;
        voyage.playerMovementScript = movement;
        voyage.cameraLookScript = look;

        events.shipHealth = ship;
        events.rockDodgeMinigame = dodge;
        // Both knot points share the single minigame, and each gets a broken and a tied visual as
        // blank-mesh children.
        events.knotPoints = new[] { KnotPoint("KnotPointBow", new Vector3(-3f, 1f, 5f), knot), KnotPoint("KnotPointStern", new Vector3(3f, 1f, -3f), knot) };
        // HelmPoint and the event manager reference each other, and the helm also reaches the
        // dodge minigame directly.
        events.helmPoint = Place("Helm", null, new Vector3(0f, 1f, -6f)).gameObject.AddComponent<HelmPoint>();
        Model("HelmWheel", events.helmPoint.transform);
        events.helmPoint.dodgeMinigame = dodge;
        events.helmPoint.eventManager = events;
        events.eventMessageText = Text("EventMessageText", canvas);

        // With the default pivot of 0.5, a size of 1200 by 700 gives a rect running from -600 to
        // 600 and from -350 to 350.
        knot.panel = UI("KnotPanel", knot.transform);
        knot.panel.sizeDelta = new Vector2(1200f, 700f);
        // This is the template for knot circles: a clickable image with a number text and an
        // approach-circle image as children.
        GameObject circle = new GameObject("KnotCircle", typeof(RectTransform), typeof(Image), typeof(Button));
        Text("Number", circle.transform);
        UI("ApproachCircle", circle.transform).gameObject.AddComponent<Image>();
        // Prefab is called only after the children exist, because it removes from the scene only
        // the objects under the template at that moment; a child added later would stay in the
        // scene.
        knot.circlePrefab = Engine.Prefab(circle).GetComponent<Button>();
        knot.ropeSegmentPrefab = Engine.Prefab(new GameObject("RopeSegment", typeof(RectTransform), typeof(Image))).GetComponent<Image>();
        knot.infoText = Text("KnotInfoText", knot.panel);
        knot.resultText = Text("KnotResultText", knot.panel);
        knot.playerMovementScript = movement;
        knot.cameraLookScript = look;
        knot.shipHealth = ship;
        knot.playerProgress = progress;

        dodge.eventManager = events;
        dodge.shipHealth = ship;
        dodge.playerProgress = progress;
        dodge.player = player.transform;
        // The stand point is one unit behind the helm at z -6, where the player is put during the
        // dodge.
        dodge.helmPlayerStandPoint = Place("HelmStandPoint", null, new Vector3(0f, 1f, -7f));
        dodge.playerMovementScript = movement;
        dodge.cameraLookScript = look;
        dodge.normalCameras = new[] { mainCamera };
        dodge.shipBackCamera = backCamera;
        // The rock path runs along z from 60 through the hit point at 0 to -20.
        dodge.rockSpawnPoint = Place("RockSpawnPoint", null, new Vector3(0f, 0f, 60f));
        dodge.rockHitPoint = Place("RockHitPoint", null, Vector3.zero);
        dodge.rockEndPoint = Place("RockEndPoint", null, new Vector3(0f, 0f, -20f));
        dodge.rockParent = Place("Rocks", null, Vector3.zero);
        // The rock templates are bare objects, with no mesh or components beyond a Transform.
        dodge.rockPrefabs = new[] { Engine.Prefab(new GameObject("RockA")), Engine.Prefab(new GameObject("RockB")) };
        dodge.splashEffect = Place("Splash", null, Vector3.zero).gameObject.AddComponent<ParticleSystem>();
        dodge.cameraTiltEffect = tilt;
        // The tilt effect and the dodge manager reference each other, so both fields must be set
        // here.
        tilt.dodgeManager = dodge;
        dodge.dangerWarningUI = UI("DangerWarning", canvas).gameObject.AddComponent<DangerWarningUI>();
        dodge.dangerWarningUI.warningText = Text("DangerWarningText", dodge.dangerWarningUI.transform);
        dodge.dodgePanel = UI("DodgePanel", canvas).gameObject;
        dodge.infoText = Text("DodgeInfoText", dodge.dodgePanel.transform);
        dodge.timeSlider = Slider("DodgeTimeSlider", dodge.dodgePanel.transform);
        dodge.finishText = Text("DodgeFinishText", dodge.dodgePanel.transform);
    }

    private static GameAudioManager Audio(bool withFootstepsAndCreaks)
    {
        GameObject gameObject = new GameObject("GameAudioManager");
        GameAudioManager audio = gameObject.AddComponent<GameAudioManager>();
        // The three AudioSources sit on the same object and differ only by the field that holds
        // each one.
        audio.sfxSource = gameObject.AddComponent<AudioSource>();
        audio.ambienceSource = gameObject.AddComponent<AudioSource>();
        audio.musicSource = gameObject.AddComponent<AudioSource>();

        // GetFields returns public fields only. Each AudioClip field gets a clip named after the
        // field, and in the game scene each AudioClip[] field gets two clips named with suffixes
        // "[0]" and "[1]"; fields of other types, including a static Instance, are left alone.
        foreach (FieldInfo field in typeof(GameAudioManager).GetFields())
        {
            if (field.FieldType == typeof(AudioClip))
                field.SetValue(audio, new AudioClip { name = field.Name });
            else if (withFootstepsAndCreaks && field.FieldType == typeof(AudioClip[]))
                field.SetValue(audio, new[] { new AudioClip { name = field.Name + "[0]" }, new AudioClip { name = field.Name + "[1]" } });
        }

        return audio;
    }

    private static KnotPoint KnotPoint(string name, Vector3 position, KnotMinigame minigame)
    {
        // The visuals are children of the point, so they move with it and share its active state.
        KnotPoint point = Place(name, null, position).gameObject.AddComponent<KnotPoint>();
        point.activeVisual = Model(name + "Broken", point.transform);
        point.completedVisual = Model(name + "Tied", point.transform);
        point.knotMinigame = minigame;
        return point;
    }

    // A visible part whose art is missing: a blank mesh.
    private static GameObject Model(string name, Transform parent)
    {
        GameObject model = Place(name, parent, Vector3.zero).gameObject;
        // The model carries only a MeshFilter with a new Mesh, which is enough for show to report
        // it.
        model.AddComponent<MeshFilter>().mesh = new Mesh();
        return model;
    }

    private static Transform Place(string name, Transform parent, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        // Passing false keeps the given position local: under a parent it is an offset, and with a
        // null parent it is the world position.
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }

    private static RectTransform UI(string name, Transform parent, Vector2 anchoredPosition = default)
    {
        RectTransform t = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        t.SetParent(parent, false);
        t.anchoredPosition = anchoredPosition;
        return t;
    }

    private static TMP_Text Text(string name, Transform parent) => UI(name, parent).gameObject.AddComponent<TextMeshProUGUI>();

    private static Slider Slider(string name, Transform parent) => UI(name, parent).gameObject.AddComponent<Slider>();

    private static void Button(string name, Transform parent, GameAudioManager audio, UnityAction onClick)
    {
        Button button = UI(name, parent).gameObject.AddComponent<Button>();
        // The action listener is added before the sound listener, so a click runs the menu action
        // first and then plays the click sound.
        button.onClick.AddListener(onClick);

        if (audio != null)
        {
            button.onClick.AddListener(audio.PlayButtonClick);
            // Hover sound comes only from this PointerEnter entry, which Commands.Point fires
            // because no real pointer exists.
            EventTrigger.Entry hover = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            hover.callback.AddListener(data => audio.PlayButtonHover());
            button.gameObject.AddComponent<EventTrigger>().triggers.Add(hover);
        }
    }
}
