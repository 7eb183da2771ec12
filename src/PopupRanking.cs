/*
 * Daily ranking board, where day 0 means today and day n means n UTC days earlier. The ranking
 * list, the player's rank and the selected day are static and shared across instances.
 * RequestRanking stores the day, posts /ranking.php and runs its callback, and the navigation
 * buttons pass Refresh as that callback. Refresh lists the rows, adds the player's own row if it
 * is missing, and sets the date label, the navigation buttons and the claim state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;
using System;

public class PopupRanking : UIPopup {
    public GameObject contents;

    public Text dayText;
    public Button prevButton;
    public Button nextButton;

    public GameObject todayPanel;
    public Text timeLeft;
    public Button claimButton;
    public Text rewardText;

    public static List<RANKING_ITEM> ranking = new List<RANKING_ITEM>();
    public static RANKING_ITEM rank;
    private static int day = 0;

    private string claimId;

    void Start() {
        // Calls UpdateTime every second after a one-second delay. It only changes the text while
        // day is 0.
        InvokeRepeating("UpdateTime", 1, 1);
        Refresh();
    }

    void OnEnable() {
        base.OnEnable();
        Refresh();
    }

    private void Clear() {
        foreach (Transform child in contents.transform)
            Destroy(child.gameObject);
    }

    void Refresh() {
        Clear();

        var prefab = PrefabHolder.instance.GetPrefab("RankingItem");
        var size = prefab.GetComponent<RectTransform>().sizeDelta;

        if (Global.userData == null)
            return;

        bool rankUnitExists = false;

        foreach (var item in ranking) {
            var itemObject = Instantiate(prefab);
            var ui = itemObject.GetComponent<UIRankingItem>();

            // A row is the player's own when its rank, nickname and unit name all match rank.
            bool isRankUnit = (rank != null && rank.rank == item.rank &&
                rank.nickname == item.nickname && rank.unitname == item.unitname);
            ui.Setup(item, isRankUnit);

            rankUnitExists |= isRankUnit;

            itemObject.transform.SetParent(contents.transform, false);
        }

        if (day == 0) {
            // The claim id comes from the UTC date in the form RANKING_yyyy-MM-dd, so each day has
            // its own claim.
            SetClaimId(DateTime.UtcNow);

            dayText.text = Global.desc.getStrings("ui.today").text;
            todayPanel.SetActive(true);
            UpdateTime();
        }
        else {
            string shortPattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            DateTime date = DateTime.UtcNow.AddDays(-day);

            SetClaimId(date);

            dayText.text = date.ToString(shortPattern);
            todayPanel.SetActive(false);
        }

        // Next moves toward today by lowering day. Previous goes back at most to day 5.
        nextButton.interactable = (day > 0);
        prevButton.interactable = (day < 5);

        // If the player ranks 99 or better but is not among the listed rows, a separator and the
        // player's row are appended.
        if (rank != null && !rankUnitExists && rank.rank <= 99) {
            AddPrefabItem("RankingSeperator");

            var itemObject = Instantiate(prefab);
            var ui = itemObject.GetComponent<UIRankingItem>();
            ui.Setup(rank, true);

            itemObject.transform.SetParent(contents.transform, false);
        }

        bool claimed = Global.userData.isClaimed(claimId);

        // Only past days can be claimed, and only once each, for ranks 1 to 99.
        bool claimable = !claimed && (day > 0) && rank != null && rank.rank <= 99;
        claimButton.interactable = claimable;

        // The button is dimmed to the disabled colour's alpha when it cannot be claimed.
        claimButton.GetComponent<CanvasGroup>().alpha = claimable ? 1 : claimButton.colors.disabledColor.a;

        rewardText.text = GetReward().ToString();
    }

    private static int GetReward() {
        if (rank == null)
            return 0;

        int value = rank.rank;
        // Rank 1 gives 50, 2 gives 40, 3 gives 30, 4 to 9 give 20, 10 to 50 give 10, and 51 to 99
        // give 5. For example, rank 27 gives 10.
        return value == 1 ? 50 : value == 2 ? 40 : value == 3 ? 30 :
            value <= 9 ? 20 : value <= 50 ? 10 : value <= 99 ? 5 : 0;
    }

    private void AddPrefabItem(string itemPath) {
        var prefab = PrefabHolder.instance.GetPrefab(itemPath);
        var itemObject = Instantiate(prefab);
        itemObject.transform.SetParent(contents.transform, false);
    }

    void UpdateTime() {
        if (day == 0) {
            // Counts down to the next UTC midnight. At 21:30:15 UTC it shows 02:29:45.
            var tomorrow = DateTime.UtcNow.AddDays(1).Date;
            TimeSpan forTomorrow = tomorrow - DateTime.UtcNow;

            timeLeft.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                forTomorrow.Hours,
                forTomorrow.Minutes,
                forTomorrow.Seconds);
        }
    }

    public void OnClickPrevious() {
        // day changes before the request is sent, but the list only refreshes when the response
        // callback runs.
        RequestRanking(++day, () => {
            Refresh();
        });
    }

    public void OnClickNext() {
        RequestRanking(--day, () => {
            Refresh();
        });
    }

    private void SetClaimId(DateTime date) {
        claimId = "RANKING_" + string.Format("{0:yyyy-MM-dd}", date);
    }

    public void OnClaimButton() {
        T1NetworkManager.PostCommand("/user/claim.php", new { id = claimId },
            () => {
                // The broadcast reaches OnResponseClaim, which refreshes so the claim button
                // reflects the new claimed state.
                UICommon.BroadcastMessage("OnResponseClaim", null);
            });
    }

    private void OnResponseClaim() {
        Refresh();
    }

    public static void RequestRanking(int day, Action action = null) {
        PopupRanking.day = day;
        T1NetworkManager.PostCommand("/ranking.php", new { full = true, day = day },
            () => {
                // The callback only runs when the active scene has build index 0.
                if (SceneManager.GetActiveScene().buildIndex == 0 && action != null) {
                    action();
                }
            }
        );
    }
}
