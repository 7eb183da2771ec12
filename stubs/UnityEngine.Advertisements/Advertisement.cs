// Stands in for Unity Ads (UnityEngine.Advertisements): an ad is always ready and is watched to
// the end at once: the result callback gets Finished on the host's next scheduled tick
// (Host.Schedule(0)), after the caller has returned. Nothing is shown or downloaded.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static void Initialize(string gameId)
        {
        }

        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("Unity Ads: " + placementId + " shown");
            Host.Schedule(0f, () => showOptions.resultCallback(ShowResult.Finished));
        }
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public enum ShowResult
    {
        Finished = 2
    }
}
