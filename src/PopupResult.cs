/*
 * Runs the post-match result screen. Start shows the score and the tank's gold bonus.
 * SetGainResult stores the server result, writes gold totals and starts the reward card reveal.
 * DoSpin turns the roulette to the stored bonus, then shows the final popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupResult : UIPopup {	
	public Roulette roulette;
	public TextWithIcon baseGold;
	public TextWithIcon finalGold;
	public Text goldBonus;
	public Text Score;

	public GameObject gainGold;
	public UIPopup popupFinal;

	public GameObject rewardCards;
	public GameObject prefabRewardCard;

	RESPONSE_RESULT result;

	void Start()
	{
		var tank = GameManager.GetMyObject();
		if (tank)
		{
			Score.text = string.Format(Global.desc.getStrings("ui.score").text, tank.GetComponent<TankHealth>().m_nScore);

			int gold_bonus = tank.GetComponent<TankSetup>().desc.gold_bonus;

			goldBonus.text = "+" + gold_bonus + "%";
			goldBonus.gameObject.SetActive(gold_bonus > 0);
		}
	}

	IEnumerator ShowRewardCards(List<int> rewardUnits)
	{
		foreach(var unit in rewardUnits)
		{
			var cardObject = Instantiate(prefabRewardCard);
			cardObject.transform.SetParent(rewardCards.transform, false);
			var card = cardObject.GetComponent<UnitCard>();
			card.Setup(unit, false);
		}
		
		// Cards are created first; after a pause, each UnitCard under the popup gets its show
		// trigger in turn, 0.3 apart.
		yield return new WaitForSeconds(0.8f);
		var cards = GetComponentsInChildren<UnitCard>();
		foreach (var card in cards)
		{
			var anim = card.GetComponent<Animator>();
			anim.SetTrigger("show");
			yield return new WaitForSeconds(0.3f);
		}
	}

	public void SetGainResult(RESPONSE_RESULT result, List<int> rewardUnits)
	{		
		// The alpha-zero color tag keeps the $ invisible while it still takes up width.
		baseGold.text = result.GAINGOLD + " <color=#00000000>$</color> +";
		finalGold.text = result.FINALGOLD + " <color=#00000000>$</color>";
		this.result = result;

		if(rewardUnits != null)
		{
			StartCoroutine(ShowRewardCards(rewardUnits));
		}
	}

	public bool isResultExists { get { return result != null; } }

	public void OnStartRouletteFade()
	{
		// Without a result there is no gold to show, so the gain display is hidden.
		if(result == null)
		{
			gainGold.SetActive(false);
		}
	}

	public void DoSpin()
	{
		if (result != null)
		{
			// There are six 60-degree slots: a BONUS of 30 is index 3, giving -180, while an
			// unlisted value gives index -1, turning +60.
			int[] bonuses = new int[] { 0, 10, 20, 30, 50, 100 };
			int index = System.Array.FindIndex(bonuses, bonus => bonus == result.BONUS);
			roulette.DoSpin(-index * 60f, ()=> { popupFinal.gameObject.SetActive(true); });
		}
	}
}
