// Stand-in for the Unity engine's modules and packages (scenes, video, Input System, UI, TextMesh Pro,
// Visual Scripting), not the modules themselves: only the members that the game's scripts and the
// example call.
using System;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The next scene is not part of these scripts: the current one is unloaded and the load printed.
        public static void LoadScene(string sceneName) => Load(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Load(sceneBuildIndex.ToString());

        static void Load(string scene) {
            Console.WriteLine("load scene " + scene);
            Engine.Reset();
        }
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        /// <summary>
        /// The clip's length; one video frame plays each engine frame.
        /// </summary>
        public ulong frameCount;
        ulong frame;

        void Update() {
            if (++frame == frameCount) loopPointReached?.Invoke(this);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;
            public CallbackContext(object value) { this.value = value; }
            public TValue ReadValue<TValue>() where TValue : struct => (TValue)value;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; }
    }
}

namespace Unity.VisualScripting
{
    public class WaitForNextFrameUnit { }
}
