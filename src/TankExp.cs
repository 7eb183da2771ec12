/*
 * Holds a tank's experience total on the server and mirrors it to the owning client by TargetRpc,
 * where RefreshUI shows progress within the current tier and opens or hides the upgrade popup.
 * tierExp holds cumulative totals, so tier n spans tierExp[n-1] to tierExp[n].
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using UnityEngine.UI;

public class TankExp : NetworkBehaviour {
	int exp;

	static int[] tierExp = { 0, 20, 100, 280, 600, 1100, 1820, 2800, 4080, 5700, 7700, 10120 };

	public int Exp {
		get{ return exp; }
	}

	void OnDisable () {
		exp = 0;
	}

    public void GainExp(int amount)
    {
		// Zero or negative amounts are ignored.
		if (amount <= 0) return;

        exp += amount;

        // The client push is skipped when the object has no client connection.
        if (connectionToClient != null)
        {
            TargetOnGainExp(connectionToClient, exp);
        }
    }

	public void ApplyExp(float ratio) {
		// Truncates toward zero: ratio 0.5 of 75 gives 37.
		exp = (int)(ratio * exp);

		if (connectionToClient != null)
			TargetOnGainExp(connectionToClient, exp);
	}

    [TargetRpc]
    void TargetOnGainExp(NetworkConnection target, int totalExp)
    {
        exp = totalExp;
        RefreshUI();
    }

    public void RefreshUI()
    {
		if (GameManager.s_Instance == null)
			return;

        var player = GameManager.GetMyObject();
        if (GameManager.GetMyObject() == this.gameObject)
        {
            var exp_bar = GameObject.Find("UI/ExpCanvas").transform.Find("Slider").gameObject;
            var currentId = player.GetComponent<TankSetup>().desc.id;
            var nextUpg = PopupUpgrade.GetNextIds(currentId);
            // The bar is hidden when no upgrade follows the current id or the id is 0.
            if (nextUpg.Length > 0 && currentId != 0)
            {
                if (!exp_bar.activeSelf) exp_bar.SetActive(true);
				var tier = GameManager.s_Instance.GetMyTier ();
				// Example: tier 3 gives maxExp 280-100 = 180; exp 150 shows 50, and exp 400 caps
				// at 180, a full bar.
				var maxExp = tierExp[tier] - tierExp[tier -1];
				var tierProgress = Math.Min(maxExp, this.exp - tierExp[tier -1]);

				var slider = exp_bar.GetComponent<Slider> ();
				slider.minValue = 0;
				slider.maxValue = maxExp;
				slider.value = tierProgress;
				if (tierProgress == maxExp && GetComponent<TankHealth>().IsAlive) {
					// Show(true) is called only if the popup is hidden or belongs to another tank
					// id, so refreshes don't reopen it.
					if (GameManager.s_Instance.popupUpgrade.gameObject.activeSelf == false || GameManager.s_Instance.popupUpgrade.currentId != currentId)
						GameManager.s_Instance.popupUpgrade.Show (true);
				} else {
					GameManager.s_Instance.popupUpgrade.Show (false);
				}
            }
            else
            {
                exp_bar.SetActive(false);
				GameManager.s_Instance.popupUpgrade.Show (false);
            }
        }
    }

    public void Reset() {
        exp = 0;
        RefreshUI();
    }

	public static int GetTierExp(int tier) {
		return tierExp [tier];
	}
	public void SetTierExp(int tier) {
		exp = tierExp [tier];
	}

	/// <summary>
	/// Runs on the owner's client and records the kill only for the local player's object.
	/// </summary>
	[TargetRpc]
	public void TargetGainKill(NetworkConnection target) {
		if (GameManager.GetMyObject () == gameObject) {
			// Increment kill count
			Global.userData.AddKill (GetComponent<TankSetup> ().desc.id);
		}
			
	}
}
