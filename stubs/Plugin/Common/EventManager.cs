// Stand-in for the game plugin's EventManager: queues callbacks and runs them on the next frames, in order.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RentaBex.Common.Plugin.Manager.Event
{
    /// <summary>Queues events raised by the logic and dispatches them once a frame, in queue order.</summary>
    public class EventManager : MonoBehaviour
    {
        private static EventManager instance;
        private readonly Queue<Action> queue = new Queue<Action>();

        /// <summary>The manager; made on an object kept across scenes when none exists yet.</summary>
        public static EventManager Instance => instance != null ? instance : new GameObject("EventManager").AddComponent<EventManager>();

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>Queues a callback without argument.</summary>
        public void QueueEvent(Action action) => this.queue.Enqueue(action);

        /// <summary>Queues a callback with one argument.</summary>
        public void QueueEvent<T>(Action<T> action, T arg) => this.queue.Enqueue(() => action(arg));

        /// <summary>Queues a callback with two arguments.</summary>
        public void QueueEvent<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2) => this.queue.Enqueue(() => action(arg1, arg2));

        /// <summary>Runs the callbacks queued before this frame; those they queue run next frame.</summary>
        private void Update()
        {
            int count = this.queue.Count;
            for (int i = 0; i < count; i++)
                this.queue.Dequeue()();
        }
    }
}
