// Stands in for the Google Play Games plug-in (GooglePlayGames): a local player who signs in at
// once, and achievements kept in memory from what the game reports. Sign-in fails when
// Application.internetReachability is NotReachable or the host says the device has no account
// (PlayGamesLocalUser.NoAccount, the start's -nosignin; Host.Reset clears it). Which achievements
// are incremental, and their total steps, is the service's configuration: the host gives it
// (DefineIncremental); an incremental one unlocks when its steps are reached. It does not reach
// any service, show any UI, or keep achievement progress across Host.Reset.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform sInstance;
        static readonly Dictionary<string, int> totalSteps = new Dictionary<string, int>();
        readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();

        static PlayGamesPlatform()
        {
            Host.OnReset += () => sInstance = null;
        }

        public static PlayGamesPlatform Instance
        {
            get { return sInstance ?? (sInstance = new PlayGamesPlatform()); }
        }

        public ILocalUser localUser { get; } = new PlayGamesLocalUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            sInstance = sInstance ?? new PlayGamesPlatform();
        }

        /// <summary>Stand-in only: the service's configuration of an incremental achievement.</summary>
        public static void DefineIncremental(string achievementId, int steps)
        {
            totalSteps[achievementId] = steps;
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return localUser.authenticated;
        }

        public string GetUserId()
        {
            return localUser.id;
        }

        public string GetServerAuthCode()
        {
            return IsAuthenticated() ? "local-auth-code" : null;
        }

        public Achievement GetAchievement(string achievementId)
        {
            Achievement a;
            if (!achievements.TryGetValue(achievementId, out a))
            {
                a = new Achievement { Id = achievementId, IsIncremental = totalSteps.ContainsKey(achievementId) };
                achievements[achievementId] = a;
            }
            return a;
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            Achievement a = GetAchievement(achievementID);
            int total;
            a.CurrentSteps += steps;
            if (totalSteps.TryGetValue(achievementID, out total) && a.CurrentSteps >= total)
            {
                a.CurrentSteps = total;
                a.IsUnlocked = true;
            }
            a.LastModifiedTime = DateTime.Now;
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievement a = GetAchievement(achievementID);
            a.IsUnlocked |= progress >= 100.0;
            a.LastModifiedTime = DateTime.Now;
            if (callback != null)
            {
                callback(true);
            }
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        /// <summary>Stand-in only: no sign-in account on the device (the start's -nosignin).</summary>
        public static bool NoAccount;

        static PlayGamesLocalUser()
        {
            Host.OnReset += () => NoAccount = false;
        }

        public bool authenticated { get; private set; }

        public string id
        {
            get { return authenticated ? "local-player" : string.Empty; }
        }

        public string userName
        {
            get { return authenticated ? "Player" : string.Empty; }
        }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = !NoAccount && Application.internetReachability != NetworkReachability.NotReachable;
            callback(authenticated);
        }
    }
}
