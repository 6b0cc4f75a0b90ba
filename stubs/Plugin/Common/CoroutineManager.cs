// Stand-in for the game plugin's CoroutineManager: runs coroutines for plain (non-behaviour) classes.
using System.Collections;
using UnityEngine;

namespace RentaBex.Common.Plugin.Manager.Coroutine
{
    /// <summary>Runs coroutines on an object kept across scenes.</summary>
    public class CoroutineManager : MonoBehaviour
    {
        private static CoroutineManager instance;

        /// <summary>Starts the coroutine on the manager (made on an object of its own when none exists yet).</summary>
        public static new UnityEngine.Coroutine StartCoroutine(IEnumerator routine)
        {
            if (instance == null)
                new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            return ((MonoBehaviour)instance).StartCoroutine(routine);
        }

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }
}
