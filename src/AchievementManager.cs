/*
 * Tracks achievement progress locally as a step count per achievement name in
 * Global.userData.achievements, compared against AchievementDescription.steps from Global.desc,
 * and mirrors it to Google Play Games. DoAchievement advances one step, saves, shows a popup on
 * completion and reports to Play Games. Sync reconciles both sides after sign-in. Play Games ids
 * are found by reflection on GPGSIds fields whose name equals the achievement name, and names
 * absent from Global.desc count as already unlocked.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

class AchievementManager
{
    public const string COLLECT = "achievement_collector__";
    /// <summary>
    /// Returns null when not signed in or when GPGSIds has no public field with exactly this name;
    /// otherwise the field's static value is used as the Play Games id.
    /// </summary>
    public static Achievement GetAchievementByName(string name)
    {
        if (!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            return null;
        }
        var achievementIds = typeof(GPGSIds).GetFields().Where(p => p.Name == name);
        if (achievementIds.Count() == 0)
        {
            return null;
        }
        var idField = achievementIds.First();
        if (idField == null)
        {
            return null;
        }
        string id = idField.GetValue(null).ToString();
        return PlayGamesPlatform.Instance.GetAchievement(id);
    }

    public static void DoAchievement(string name)
    {
        if (IsUnlocked(name))
        {
            return;
        }

        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return;
        }

        int count = 0;
        Global.userData.achievements.TryGetValue(name, out count);
        // Clamps the new count to 1..steps; e.g. steps 5 and a stored 2 gives 3.
        count = Math.Max(Math.Min(desc.steps, count + 1), 1);
        Global.userData.achievements[name] = count;
        Global.userData.Save();
        // The popup fires on the step that reaches steps; later calls return early at IsUnlocked,
        // so it shows once per local unlock.
        if (count >= desc.steps)
        {
            Notify(name);
        }

        // The server report comes after the local save, so progress is kept even when not signed
        // in, where this lookup returns null.
        var ach = GetAchievementByName(name);
        if (ach == null)
        {
            return;
        }
        if (ach.IsIncremental)
        {
            // Incremental achievements get one step per call, matching the local +1;
            // non-incremental ones are reported complete on every call.
            PlayGamesPlatform.Instance.IncrementAchievement(ach.Id, 1, (success) => {});
        }
        else
        {
            PlayGamesPlatform.Instance.ReportProgress(ach.Id, 100f, (success) => { });
        }
    }

    public static void Notify(string name)
    {
        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return;
        }

        // Requires both the AchievementNotify prefab and a scene object named "UI"; the popup is
        // parented under that object and filled by UIAchievement.Setup.
        GameObject prefab = PrefabHolder.instance.GetPrefab("AchievementNotify");
        GameObject go = GameObject.Find("UI");
        GameObject notification = UnityEngine.Object.Instantiate(prefab, go.transform, false);
        UIAchievement ui = notification.GetComponent<UIAchievement>();
        ui.Setup(desc);
    }

    public static void Sync()
    {
        // A signed-in account that differs from the stored one wipes local progress before
        // merging; an empty stored id skips the check.
        if (!string.IsNullOrEmpty(Global.userData.lastUserId))
        {
            if (Global.userData.lastUserId != Social.localUser.id)
            {
                // reset data by new user
                Global.userData.ResetAchievements();
            }
        }

        Global.userData.lastUserId = Social.localUser.id;
        Global.userData.lastUserName = Social.localUser.userName;

        foreach (AchievementDescription desc in Global.desc.achievement)
        {
            Achievement ach = GetAchievementByName(desc.id);
            if (ach == null)
            {
                continue;
            }

            // Local unlock not yet on the server: incremental ones are pushed by the full steps
            // count, others set to 100%.
            if (IsUnlocked(desc.id) && ach.IsUnlocked == false)
            {
                if (ach.IsIncremental)
                {
                    PlayGamesPlatform.Instance.IncrementAchievement(ach.Id, desc.steps, null);
                }
                else
                {
                    PlayGamesPlatform.Instance.ReportProgress(ach.Id, 100f, null);
                }
            }

            // A server-only unlock sets the local count to steps; otherwise local becomes
            // max(local, server CurrentSteps), e.g. local 3 and server 5 gives 5.
            if (!IsUnlocked(desc.id) && ach.IsUnlocked == true)
            {
                // from server
                Unlock(desc.id);
            }
            else
            {
                int steps = 0;
                Global.userData.achievements.TryGetValue(desc.id, out steps);
                Global.userData.achievements[desc.id] = Math.Max(steps, ach.CurrentSteps);
            }

            if (ach.IsUnlocked && ach.LastModifiedTime < new DateTime(2017, 6, 16))
            {
                SetAsUnlocked(desc.id);
            }
        }
    }

    static void SetAsUnlocked(string id)
    {
        // Resets the first stat whose unlock_by equals this achievement id; if none matches,
        // nothing happens.
        var stat = Global.desc.stat.Where(s => s.unlock_by == id);
        if (stat.Count() > 0)
        {
            Global.userData.Reset(stat.First().id);
        }
    }

    public static void Unlock(string name)
    {
        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return;
        }
        Global.userData.achievements[name] = desc.steps;
    }

    /// <summary>
    /// Unknown names return true, which makes DoAchievement a no-op for them.
    /// </summary>
    public static bool IsUnlocked(string name)
    {
        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return true;
        }

        int count = 0;
        Global.userData.achievements.TryGetValue(name, out count);
        return count >= desc.steps;
    }

    public static string GetLockDescription(string name)
    {
        if (name == null || name == string.Empty)
        {
            return string.Empty;
        }

        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return string.Empty;
        }

        // Lock text is the "acname." entry and the "acdesc." entry for the name, separated by a
        // blank line.
        return Global.desc.getStrings("acname." + name).text + "\n\n" + Global.desc.getStrings("acdesc." + name).text;
    }

    public static float GetUnlockProgress(string name)
    {
        if (name == null || name == string.Empty)
        {
            return 0f;
        }

        AchievementDescription desc = Global.desc.getAchievement(name);
        if (desc == null)
        {
            return 0f;
        }

        // Single-step achievements return NaN instead of a ratio; multi-step ones return
        // count/steps, e.g. 3 of 10 gives 0.3.
        if (desc.steps <= 1)
        {
            return float.NaN;
        }

        int count = 0;
        Global.userData.achievements.TryGetValue(name, out count);
        return ((float)count/desc.steps);
    }
}
