/*
 * Turns each typed line into one command that drives the game. Any command that acts runs at least
 * one frame through Frames so that its effect takes hold, while show only prints what exists and
 * does not advance time. Buttons and sliders are looked up by name prefix among controls the mouse
 * could reach. A click first runs Point, which keeps the last control in a static field so that
 * hover entries run only when the pointer moves to a different control. A wrong word count or a
 * bad number or key falls through to the unknown-command message.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The typed commands: each runs frames of 1/60 s, or says what the screen shows.
/// </summary>
public static class Commands
{
    /// <summary>
    /// The control the pointer last moved onto; it persists across commands and scene loads, and it
    /// starts as null.
    /// </summary>
    private static Selectable pointed;

    public static void Execute(string line)
    {
        // Splitting drops empty entries, so "wait   2" still has two words, but only spaces
        // separate words and a tab stays inside a word.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // An empty or all-space line gives "", which matches no branch and prints nothing.
        string command = words.Length > 0 ? words[0] : "";

        if (command == "wait" && words.Length == 2 && Number(words[1], out float seconds))
        {
            Frames(seconds);
        }
        else if (command == "press" && words.Length == 2 && Key(words[1], out KeyCode key))
        {
            Input.Press(key);
            Frames(0f);
        }
        else if (command == "hold" && words.Length == 3 && Key(words[1], out key) && Number(words[2], out seconds))
        {
            // The key is down for every frame of the run and released afterwards; without the
            // release it would stay held into later commands.
            Input.Hold(key, true);
            Frames(seconds);
            Input.Hold(key, false);
        }
        else if (command == "click" && words.Length == 2)
        {
            // Active has already printed a message when nothing matches, so a null result is
            // skipped silently here.
            Button button = Active<Button>(words[1]);

            if (button != null)
            {
                Point(button);
                button.onClick.Invoke();
                Frames(0f);
            }
        }
        else if (command == "slide" && words.Length == 3 && Number(words[2], out float value))
        {
            Slider slider = Active<Slider>(words[1]);

            if (slider != null)
            {
                slider.value = value;
                Frames(0f);
            }
        }
        else if (command == "goto" && words.Length == 2)
        {
            Goto(words[1]);
        }
        else if (command == "show" && words.Length == 1)
        {
            Show();
        }
        else if (command != "")
        {
            Console.WriteLine("Unknown command: " + line.Trim() + " (wait S, press KEY, hold KEY S, click NAME, slide NAME V, goto NAME, show, quit)");
        }
    }

    /// <summary>Runs the frames of so many seconds, at least one; a scene that loads gets its first frame too.</summary>
    public static void Frames(float seconds)
    {
        string scene = SceneManager.GetActiveScene().name;
        // If Time.FrameLength is 1/60 s, then 0.5 s gives 30 frames, and 0.004 s rounds to 0 and
        // is raised to 1, which is how press and click get their single frame.
        int count = Math.Max(1, (int)Math.Round(seconds / Time.FrameLength));

        // Stops early once a quit is requested, so the host loop can end without running the
        // remaining frames.
        for (int i = 0; i < count && !Engine.QuitRequested; i++)
            Engine.Frame();

        // Scenes are compared by name, so reloading the scene that was already active gets no
        // extra frame.
        if (SceneManager.GetActiveScene().name != scene)
            Engine.Frame();
    }

    // Walking, which no script of the game does: the player steps beside the named object while
    // its movement is enabled.
    private static void Goto(string name)
    {
        LevelJourneyManager journey = Object.FindObjectOfType<LevelJourneyManager>();
        // RectTransforms are excluded so that UI objects are never targets, and the first prefix
        // match in creation order wins: "goto Knot" reaches KnotPointBow, not KnotPointStern.
        Transform target = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => !(t is RectTransform) && t.name.StartsWith(name));

        if (journey == null || target == null)
            Console.WriteLine("Nothing called " + name + " to walk to.");
        else if (!journey.playerMovementScript.enabled)
            Console.WriteLine("The player can't walk now.");
        else
        {
            // The player lands one unit along world x from the target, at the target's height.
            GameObject.FindGameObjectWithTag("Player").transform.position = target.position + Vector3.right;
            Console.WriteLine("The player stands beside " + target.name + ".");
        }
    }

    private static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);

        foreach (Camera camera in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
            Console.WriteLine("camera: " + camera.name);

        // Only objects active in the hierarchy are listed, because FindObjectsOfType skips the
        // rest, and one object can print several lines, for example a panel that also has text.
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
        {
            TMP_Text text = t.GetComponent<TMP_Text>();
            Slider slider = t.GetComponent<Slider>();
            MeshFilter filter = t.GetComponent<MeshFilter>();

            if (t.name.EndsWith("Panel"))
                Console.WriteLine("panel: " + t.name);

            if (text != null && text.text != "")
                Console.WriteLine("text " + t.name + ": " + text.text.Replace("\n", " / "));

            if (slider != null)
                Console.WriteLine("slider " + t.name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));

            if (t.GetComponent<Button>() != null)
                Console.WriteLine("button " + t.name);

            if (filter != null && filter.mesh != null)
                Console.WriteLine("mesh " + t.name + ": " + filter.mesh.vertexCount + " vertices");
        }
    }

    // The pointer moves onto the control: its PointerEnter entries run when it comes from elsewhere.
    private static void Point(Selectable control)
    {
        EventTrigger trigger = control.GetComponent<EventTrigger>();

        // A button that has no EventTrigger, such as a shop button, still becomes the pointed
        // control, so moving back to a sounding button plays its hover again.
        if (control != pointed && trigger != null)
        {
            foreach (EventTrigger.Entry entry in trigger.triggers.Where(e => e.eventID == EventTriggerType.PointerEnter))
                entry.callback.Invoke(new BaseEventData());
        }

        pointed = control;
    }

    // The control that the mouse can reach: active, enabled and interactable, its name starting
    // with the given one; says so when there is none.
    private static T Active<T>(string name) where T : Selectable
    {
        // FindObjectsOfType already leaves out inactive objects. Of several same-named controls,
        // such as the three Back buttons Scenes makes, only those under active panels count, and
        // the first one made wins.
        T control = Object.FindObjectsOfType<T>().FirstOrDefault(c => c.enabled && c.interactable && c.name.StartsWith(name));

        if (control == null)
            Console.WriteLine("No active " + typeof(T).Name.ToLowerInvariant() + " " + name + ".");

        return control;
    }

    /// <summary>
    /// Invariant culture means "0.5" always uses a dot. Negative values and NaN fail the check, so
    /// "wait -1" reports an unknown command.
    /// </summary>
    private static bool Number(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0f;

    /// <summary>
    /// Parsing ignores case, so "space" works. A numeric word also parses, and IsDefined then
    /// rejects any number that names no key.
    /// </summary>
    private static bool Key(string word, out KeyCode key) =>
        Enum.TryParse(word, true, out key) && Enum.IsDefined(key);
}
