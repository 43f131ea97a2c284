// Stand-in for the Unity engine: events, UI components, event triggers, TextMesh Pro text and scene
// loading.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();

        internal UnityEventBase Copy()
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            copy.calls = new List<Delegate>(calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToList())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToList())
                call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        public float minValue = 0f;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        private float current;

        // Clamped to the range; a changed value is reported to the listeners.
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);

                if (clamped == current)
                    return;

                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public enum EventTriggerType
    {
        PointerEnter
    }

    // Holds entries that the pointer runs; the start's click moves the pointer.
    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }
    }
}

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string pending, active;

        /// <summary>The host's builder for a scene: it makes the scene's objects, as a scene file holds them.</summary>
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        /// <summary>
        /// Before the first scene has loaded, the name here is null, unlike Unity, where a running
        /// player always has a named active scene.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = active };

        // The scene changes at the end of the frame.
        public static void LoadScene(string sceneName)
        {
            if (builders.ContainsKey(sceneName))
                pending = sceneName;
            else
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
        }

        internal static void EndFrame()
        {
            if (pending == null)
                return;

            active = pending;
            pending = null;
            Engine.LoadScene(builders[active]);
        }
    }
}
