using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// One instance per scene, reachable through Instance from Awake until it is destroyed.
    /// </summary>
    public class SceneSingleton<T> : MonoBehaviour where T : SceneSingleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
