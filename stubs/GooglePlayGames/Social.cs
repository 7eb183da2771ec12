// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms, with Play Games as the active
// platform: localUser is PlayGamesPlatform.Instance.localUser. No achievements UI is shown (it
// only logs).
using System;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser
        {
            get { return PlayGamesPlatform.Instance.localUser; }
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements UI");
        }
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
        void Authenticate(Action<bool> callback);
    }
}
