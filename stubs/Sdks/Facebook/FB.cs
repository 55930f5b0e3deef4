// Stand-in for Facebook.Unity (Facebook SDK for Unity): FB.Init succeeds, but nobody is ever
// signed in: a login answers cancelled, a Graph API call answers with an error, and logging
// calls are no-ops. Callbacks run on the engine loop.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Always false in this stub, unlike the Facebook SDK, where it tells whether a user has
        /// signed in.
        /// </summary>
        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                EngineLoop.Post(() => onInitComplete());
        }

        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Unlike the Facebook SDK, no login dialog opens here: a given callback just gets a
        /// cancelled result.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (callback != null)
                EngineLoop.Post(() => callback(new Result(null, true)));
        }

        public static void LogOut()
        {
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (callback != null)
                EngineLoop.Post(() => callback(new Result("Not logged in", false)));
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
        }

        class Result : ILoginResult, IGraphResult
        {
            public string Error { get; private set; }
            public bool Cancelled { get; private set; }
            public string RawResult { get { return null; } }
            public Texture2D Texture { get { return null; } }

            public Result(string error, bool cancelled)
            {
                Error = error;
                Cancelled = cancelled;
            }
        }
    }
}
