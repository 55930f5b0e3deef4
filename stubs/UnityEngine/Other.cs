// Stand-in for UnityEngine.Networking, .Analytics, .Audio, .Rendering, .Serialization and
// .SocialPlatforms with the static UnityEngine.Social (Unity engine). The platform sign-in answers
// not signed in; analytics events are dropped; UnityWebRequest does a real GET.
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests here time out after 30 seconds, while Unity's UnityWebRequest.timeout defaults
        /// to 0, which means no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url;
        UnityWebRequest(string url) { this.url = url; }

        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        /// <summary>
        /// Unity exposes the response body through downloadHandler.text, but this stub keeps it on
        /// the request itself.
        /// </summary>
        public string text { get; private set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        /// <summary>The GET runs on a worker; the result is set on the loop's thread (EngineLoop.Post).</summary>
        public AsyncOperation SendWebRequest()
        {
            var op = new AsyncOperation();
            client.GetStringAsync(url).ContinueWith(t => EngineLoop.Post(() =>
            {
                // GetStringAsync throws on an HTTP error status, so a response such as 404 is also
                // reported here as a network error; Unity sets isHttpError for that case and
                // leaves isNetworkError false.
                if (t.IsFaulted || t.IsCanceled)
                {
                    isNetworkError = true;
                    error = t.Exception != null ? t.Exception.GetBaseException().Message : "Request timeout";
                }
                else
                {
                    text = t.Result;
                }
                op.progress = 1f;
                op.isDone = true;
            }));
            return op;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Rendering
{
    public enum CullMode { Off, Front, Back }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; private set; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool, string> callback);
        void LoadFriends(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }

    /// <summary>No platform account here: never signed in; callbacks come on the next loop tick.</summary>
    internal sealed class LocalPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public string id { get { return ""; } }
        public string userName { get { return ""; } }
        public bool authenticated { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public void Authenticate(Action<bool, string> callback) { EngineLoop.Post(() => callback(false, "No social platform")); }
        public void LoadFriends(Action<bool> callback) { EngineLoop.Post(() => callback(false)); }
        public void LoadAchievements(Action<IAchievement[]> callback) { EngineLoop.Post(() => callback(new IAchievement[0])); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { EngineLoop.Post(() => callback(false)); }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new LocalPlatform();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }
    }
}
