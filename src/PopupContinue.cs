/*
 * Runs the continue popup. On start it decides whether to offer a Start4 restart or a plain
 * continue, fills each option's cooldown slider, and counts down from 5 to 0. The two ad-button
 * handlers ask the player's TankHealth to continue and stamp the matching static cooldown time,
 * which the next popup's check reads.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupContinue : UIPopup
{
	public Text Countdown;
	public Button ContinueButton;
	public Slider ContinueCooltime;
	public Button Start4Button;
	public Slider Start4Cooltime;

	//sec
	const int CONTINUE_COOL_TIME = 600;
	const int START4_COOL_TIME = 180;

	/// <summary>
	/// Static, so cooldowns carry over between popups. Starting at minus the cooldown makes
	/// continue available at once. lastStart4Time starts at 0, so Start4 stays cooling for the
	/// first 180 seconds of Time.time.
	/// </summary>
	private static float lastContinueTime = -CONTINUE_COOL_TIME;
	private static float lastStart4Time;

	public void Start()
	{
		StartCoroutine(ContinueCountdown());
	}

	private IEnumerator ContinueCountdown()
	{
		// Fraction of the cooldown that has passed, e.g. 300 s since the last continue gives 0.5;
		// clamped to 0..1.
		ContinueCooltime.value = Mathf.Clamp((Time.time - lastContinueTime)/CONTINUE_COOL_TIME, 0 , 1);
		bool isContinueCooled = Time.time > lastContinueTime + CONTINUE_COOL_TIME;
		ContinueCooltime.interactable = isContinueCooled;

		Start4Cooltime.value = Mathf.Clamp((Time.time - lastStart4Time)/START4_COOL_TIME, 0 , 1);
		bool isStart4Cooled = Time.time > lastStart4Time + START4_COOL_TIME;

		bool isUnder4 = true;
		// Start4 button enables only if the unit level is under 4
		GameObject myObject = GameManager.GetMyObject();
		if (myObject)
		{
			TankSetup setup = myObject.GetComponent<TankSetup>();
			int unitId = GameManager.GetBaseId(setup.desc.id);
			bool isUnitPromotable = PopupUpgrade.GetNextIds(unitId).Length > 0 ;
			isUnder4 = (myObject.GetComponent<TankExp>().Exp < TankExp.GetTierExp(3));

			if(isUnitPromotable && isUnder4 && isStart4Cooled)
			{
				Start4Button.gameObject.SetActive(true);
				Start4Button.interactable = true;
				Start4Cooltime.interactable = true;
			}
			else
			{
				Start4Button.gameObject.SetActive(false);
				Start4Button.interactable = false;
				Start4Cooltime.interactable = false;
			}
		}

		// Continue button enables only of Start4 button is disable
		if( isContinueCooled && !Start4Button.interactable &&!isUnder4)
		{
			ContinueButton.gameObject.SetActive(true);
			ContinueButton.interactable = true;
			ContinueCooltime.interactable = true;
		}
		else
		{
			ContinueButton.gameObject.SetActive(false);
			ContinueButton.interactable = false;
			ContinueCooltime.interactable = false;
		}

		Countdown.gameObject.SetActive(ContinueButton.gameObject.activeSelf || Start4Button.gameObject.activeSelf);
		// Six ticks, 5 down to 0, one second each.
		for (int i=5; i>=0; --i)
		{
			Countdown.text = i.ToString();
			yield return new WaitForSeconds(1.0f);
		}
	}
	public void OnContinueAdButton()
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject)
		{
			TankHealth health = myObject.GetComponent<TankHealth>();
			health.CmdRequestContinue(false);
			lastContinueTime = Time.time;
		}
	}

	public void OnStart4AdButton()
	{
		GameObject myObject = GameManager.GetMyObject();
		if (myObject)
		{
			TankHealth health = myObject.GetComponent<TankHealth>();
			health.CmdRequestContinue(true);
			lastStart4Time = Time.time;
		}
	}
}
