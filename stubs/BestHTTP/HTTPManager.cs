// Stand-in for BestHTTP (Best HTTP/2 Pro): HTTPManager. HTTPRequest needs no set-up here; the
// finished requests' callbacks run on the engine loop in the frame's update (as BestHTTP's update
// delegator runs them), so a scene loaded the frame before is there when they run.
using System;
using System.Collections.Concurrent;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();

        static HTTPManager()
        {
            UnityEngine.EngineLoop.Updating += delta => OnUpdate();
            UnityEngine.EngineLoop.Resetting += () => { Action a; while (finished.TryDequeue(out a)) { } };
        }

        public static void Setup()
        {
        }

        /// <summary>Queues a finished request's callback for the next update. Safe from any thread.</summary>
        internal static void Finished(Action callback)
        {
            finished.Enqueue(callback);
        }

        /// <summary>Runs the callbacks of the requests finished so far; an exception in one is logged.</summary>
        static void OnUpdate()
        {
            int n = finished.Count;
            Action callback;
            while (n-- > 0 && finished.TryDequeue(out callback))
            {
                try { callback(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }
    }
}
