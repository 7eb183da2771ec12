using UnityEngine;
using System;

public class UIRankingCount : UICountLabel
{
	void Start()
	{
		UpdateLabel();
	}

	public void OnClaimed()
	{
		UpdateLabel();
	}

	public void OnLoginSuccess()
	{
		CheckRanking();
	}

	void CheckRanking()
	{
		var lastTime = Util.DateTimeFromUnixTime(Global.userData.lastRankingCheck).ToUniversalTime();
		// Uses the UTC date. Attendance uses local time, so the two can roll over at
		// different moments.
		if(DateTime.UtcNow.Date != lastTime.Date)
		{
			PopupRanking.RequestRanking(
				1,
				()=>{
					Global.userData.lastRankingCheck = Util.UnixTimeNow();
					Global.userData.lastRanking = (PopupRanking.rank!=null) ? PopupRanking.rank.rank : 0;

					// Ranking check time is saved even if the component is gone. Unity's overloaded
					// == reports a destroyed object as null.
					if(this == null) // disposed while request data
						return;

					int rankingClaimableCount = UpdateLabel();

					// new arrived
					if(rankingClaimableCount > 0)
					{
						UICommon.BroadcastMessage("OnShowRanking", null);
					}
				});
		}
	}

	public override int GetCount()
	{
		return GetRankingClaimableCount();
	}

	public static int GetRankingClaimableCount()
	{
		// Yesterday's UTC date keys the claim. One reward is claimable when it is unclaimed and
		// the last rank was 1–99.
		var referDate = DateTime.UtcNow.AddDays(-1);

		string key = "RANKING_" + string.Format("{0:yyyy-MM-dd}", referDate);
		bool isClaimed = Global.userData.isClaimed(key);
		bool isClaimable = isClaimed == false && 1 <= Global.userData.lastRanking && Global.userData.lastRanking <= 99;
		return isClaimable ? 1 : 0;
	}
}
