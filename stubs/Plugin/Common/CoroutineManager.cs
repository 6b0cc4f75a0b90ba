// Stand-in for the game plugin's CoroutineManager: runs coroutines for plain (non-behaviour) classes.
using System.Collections;
using UnityEngine;

namespace RentaBex.Common.Plugin.Manager.Coroutine
{
    /// <summary>Runs coroutines on an object kept across scenes.</summary>
    public class CoroutineManager : MonoBehaviour
    {
        private static CoroutineManager instance;

        /// <summary>Starts the coroutine on the manager's object (made on first use).</summary>
        public static new UnityEngine.Coroutine StartCoroutine(IEnumerator routine)
        {
            if (instance == null)
            {
                GameObject go = new GameObject("CoroutineManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<CoroutineManager>();
            }
            return ((MonoBehaviour)instance).StartCoroutine(routine);
        }
    }
}
