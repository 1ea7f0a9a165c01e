// Stand-in for the Unity engine's scenes (UnityEngine.SceneManagement), uGUI (UnityEngine.UI), events
// (UnityEngine.Events, UnityEngine.EventSystems) and IMGUI (GUI, Rect). Scenes are not written: loading
// one runs the builder that the host registered for its name; unloading destroys the objects of that
// scene but those kept with DontDestroyOnLoad. GUI draws nothing: it keeps the texts of the frame in
// GUI.drawn, and a GUI.Button returns true in the frame in which the host clicks its caption.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public static class GUI
    {
        /// <summary>The texts that boxes, labels and buttons showed this frame.</summary>
        public static List<string> drawn = new List<string>();

        public static void Box(Rect position, string text) { drawn.Add(text); }

        public static void Label(Rect position, string text) { drawn.Add(text); }

        public static bool Button(Rect position, string text)
        {
            drawn.Add(text);
            if (EngineHost.pendingGuiClick != text) return false;
            EngineHost.pendingGuiClick = null;
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;

        public bool isLoaded { get { return EngineHost.loadedScenes.Contains(name); } }
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (string s in new List<string>(EngineHost.loadedScenes)) EngineHost.UnloadScene(s);
            }
            EngineHost.BuildScene(sceneName);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            EngineHost.UnloadScene(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene { name = name };
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }

        public void SetNativeSize() { }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Scrollbar : MonoBehaviour
    {
        public float value { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}

namespace UnityEngine.Networking
{
    // The scripts name this namespace; WWW stands in UnityEngine, as in the Unity version they were written for.
    internal static class NetworkingNamespace { }
}
