using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test has its own PlayerPrefs file and seed, loads the scenes that the start builds and
/// drives them a frame at a time through the start's commands; what the game prints is kept.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly StringWriter printed = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected GameTest(int seed)
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        UnityEngine.Random.InitState(seed);
        Engine.QuitRequested = false;
        Console.SetOut(printed);
        Scenes.Register();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(PlayerPrefs.FilePath);
    }

    /// <summary>Loads a scene; `inspector` sets fields before its first frame, as the Inspector would.</summary>
    protected static void Load(string scene, Action inspector = null)
    {
        SceneManager.LoadScene(scene);
        Engine.Frame();
        inspector?.Invoke();
        Engine.Frame();
    }

    /// <summary>The game scene with no random events, for the jobs that don't want them.</summary>
    protected static void LoadQuietVoyage() =>
        Load("GameScene", () => Find<ShipEventManager>().minTimeBetweenEvents = Find<ShipEventManager>().maxTimeBetweenEvents = 1000f);

    /// <summary>Saves values, as an earlier run of the game would have.</summary>
    protected static void Saved(params (string key, int value)[] values)
    {
        foreach ((string key, int value) in values)
            PlayerPrefs.SetInt(key, value);

        PlayerPrefs.Save();
    }

    /// <summary>Reads the PlayerPrefs file again, as the next start of the game does.</summary>
    protected static void ReadSavedPrefs() => PlayerPrefs.FilePath = PlayerPrefs.FilePath;

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
            Commands.Execute(command);
    }

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>What the game printed since the last call.</summary>
    protected string Printed()
    {
        string text = printed.ToString();
        printed.GetStringBuilder().Clear();
        return text;
    }
}
