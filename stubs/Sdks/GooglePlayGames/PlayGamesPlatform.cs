// Stand-in for GooglePlayGames (Google Play Games plugin for Unity): nobody is signed in, so an
// achievement increment answers false and the achievements screen closes at once.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public static PlayGamesPlatform Activate()
        {
            return instance;
        }

        public void SignOut()
        {
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            if (callback != null)
                EngineLoop.Post(() => callback(false));
        }

        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            if (callback != null)
                EngineLoop.Post(() => callback(UIStatus.UserClosedUI));
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum UIStatus
    {
        UserClosedUI
    }
}
