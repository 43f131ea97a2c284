// Stand-in for the Unity engine: time, input, saved settings, logging, sound and the plain
// holders (cameras, particles, meshes, cursor, attributes). Nothing is drawn and no sound card is
// used: sounds print their clip and the loudness heard.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Tick()
        {
            frameCount++;
            // deltaTime here is always a sixtieth of a second times timeScale, unlike Unity, where
            // it is the measured length of the last frame.
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode
    {
        A, D, E, O, P, S, W, Escape, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    /// <summary>Keys that the host presses (down for one frame) or holds.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        /// <summary>The key goes down in the next frame and up after it.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        public static void Hold(KeyCode key, bool isHeld)
        {
            if (!isHeld)
                held.Remove(key);
            else if (held.Add(key))
                pressed.Add(key);
        }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);

        public static float GetAxisRaw(string axisName)
        {
            // Any axis name other than "Horizontal" reads the vertical keys here, unlike Unity,
            // which throws an ArgumentException for an axis that is not set up.
            bool horizontal = axisName == "Horizontal";
            bool positive = horizontal ? GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) : GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow);
            bool negative = horizontal ? GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) : GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow);
            return (positive ? 1f : 0f) - (negative ? 1f : 0f);
        }
    }

    /// <summary>Ints and floats by key, written to a file by Save.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a tab-separated text file under the local application data folder, unlike
        /// Unity, which keeps PlayerPrefs in the platform's own store, such as the registry on
        /// Windows.
        /// </summary>
        private static string filePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Program", "PlayerPrefs.txt");
        private static Dictionary<string, string> values;

        /// <summary>The file that holds the saved values; setting it reads that file.</summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                values = null;
            }
        }

        private static Dictionary<string, string> Values => values ??= File.Exists(filePath)
            ? File.ReadAllLines(filePath).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllLines(filePath, Values.Select(p => p.Key + "\t" + p.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static void Quit() => Engine.QuitRequested = true;
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop, playOnAwake = true;
        public float spatialBlend;

        public void Play() => Console.WriteLine("[sound] " + clip?.name + " at " + Loudness(1f) + (loop ? ", looping" : ""));
        public void Stop() => Console.WriteLine("[sound] " + clip?.name + " stopped");

        // Unity mixes a one-shot at its volumeScale times the source's volume.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Console.WriteLine("[sound] " + clip.name + " at " + Loudness(volumeScale));

        private string Loudness(float scale) => (scale * volume).ToString("0.00", CultureInfo.InvariantCulture);
    }

    public class Camera : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public void Play() => Console.WriteLine("[particles] " + name + " at " + transform.position);
    }

    public class CharacterController : Component
    {
        public bool enabled = true;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;

        public int vertexCount => vertices == null ? 0 : vertices.Length;

        /// <summary>
        /// Does nothing here, unlike Unity, which computes the mesh's normals from its triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            types = new[] { requiredComponent, requiredComponent2 };
        }
    }
}
