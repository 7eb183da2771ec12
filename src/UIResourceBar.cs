/*
 * Shows the gold and gem balances and animates changes. Refresh caches the balances;
 * OnResourceChanged counts from the cached values to the new ones, then refreshes.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIResourceBar : MonoBehaviour {

	int currentGold;
	int currentGem;

	void Start()
	{
		Refresh();
	}

	void OnEnable()
	{
		Refresh();
	}

	void Set(int gold, int gem)
	{
		Text goldUI = transform.Find("LabelGold").gameObject.GetComponent<Text>();
		goldUI.text = System.Convert.ToString(gold);

		Text gemUI = transform.Find("LabelGem").gameObject.GetComponent<Text>();
		gemUI.text = System.Convert.ToString(gem);
	}

	void Refresh()
	{
		currentGold = Global.userData.resource.gold_balance;
		currentGem = Global.userData.resource.gem_balance;
		Set(currentGold, currentGem);
	}

	public void OnResourceChanged()
	{
		// The cached values are the starting point, so they must still hold the old balance when
		// this is called.
		StartCoroutine(Count(currentGold, currentGem));
	}

	IEnumerator Count(int oldGold, int oldGem)
	{
		yield return StartCoroutine(Util.DoFade(0.5f, t=>{
			// Interpolates between the balances, truncated, e.g. 100→300 gold at t=0.5 shows 200.
			Set((int)Mathf.Lerp(oldGold, Global.userData.resource.gold_balance, t),
				(int)Mathf.Lerp(oldGem, Global.userData.resource.gem_balance, t));
		}));

		Refresh();
	}
}
