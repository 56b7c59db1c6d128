// Stand-in for UnityEngine.SceneManagement, written for this project; not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Loads a scene by name through the builder that the host registered for it: the current
    /// scene's objects are destroyed, then the builder creates the new ones and they wake.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static string _pending;
        private static Scene _active;

        /// <summary>The stand-in's own: the host names the code that builds a scene's objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            _builders[name] = build;
        }

        public static Scene GetActiveScene()
        {
            return _active;
        }

        /// <summary>Inside a frame the load happens at the frame's end, as in Unity; outside, at once.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!_builders.ContainsKey(sceneName))
            {
                throw new ArgumentException("Scene '" + sceneName + "' is not registered");
            }
            _pending = sceneName;
            if (!PlayerLoop.InFrame)
            {
                LoadPending();
            }
        }

        internal static void LoadPending()
        {
            if (_pending == null)
            {
                return;
            }
            var name = _pending;
            _pending = null;
            PlayerLoop.UnloadScene();
            _active = new Scene { name = name };
            PlayerLoop.Loading = true;
            try
            {
                _builders[name]();
            }
            finally
            {
                PlayerLoop.Loading = false;
            }
            PlayerLoop.AwakeScene();
        }
    }
}
