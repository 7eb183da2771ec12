/*
 * Go hides the button and requests a rewarded ad, DoSpin turns the wheel to a result slot, and
 * ShowResult shows the gold or gem gained or closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupRoulette : UIPopup {
	public GameObject goButton;
	public UIPopup popupResourceResult;
	public TextWithIcon resultGold;
	public TextWithIcon resultGem;

	private void OnEnable()
	{
		base.OnEnable();
		goButton.SetActive(true);
		popupResourceResult.gameObject.SetActive(false);
		var roulette = GetComponentInChildren<Roulette>();
		roulette.ResetAngle();
	}

	public void DoSpin(int result, System.Action callback)
	{
		var roulette = GetComponentInChildren<Roulette>();
		// Each slot spans 60 degrees, so result 2 turns the wheel to -120.
		roulette.DoSpin(-result * 60f, callback);
	}

	public void Go()
	{
		goButton.SetActive(false);
		App.instance.PlayRouletteRewardedAd();
	}

	/// <summary>
	/// Results 1 and 4 are gold and 0 and 3 are gems; any other value, null included, closes the
	/// popup.
	/// </summary>
	bool isResponseGold(int? n)
	{
		return (n == 1 && n != null) || (n == 4 && n != null);
	}

	bool isResponseGem(int? n)
	{
		return (n == 0 && n != null) || (n == 3 && n != null);
	}

	public void ShowResult(T1NetworkManager.WebResponseType response)
	{		
		if (isResponseGold(response.ROULETTE) || isResponseGem(response.ROULETTE))
		{
			popupResourceResult.Show(true);			
			resultGem.gameObject.SetActive(isResponseGem(response.ROULETTE));
			resultGold.gameObject.SetActive(isResponseGold(response.ROULETTE));

			if (isResponseGold(response.ROULETTE))
			{
				// The gain is the response balance minus the local balance, so it is right only
				// while local data still holds the old balance.
				resultGold.text = (response.RESOURCE.gold_balance - Global.userData.resource.gold_balance) + " <color=#00000000>$</color>";
			}
			else
			{
				resultGem.text = (response.RESOURCE.gem_balance - Global.userData.resource.gem_balance) + " <color=#00000000>$</color>";
			}
		}
		else
		{
			Show(false);
		}
	}
}
