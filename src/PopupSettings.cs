/*
 * Start copies the saved sound, music, auto-target and language into the controls. Each toggle
 * handler writes one setting, saves and reapplies the settings. The login button reflects and
 * drives the social login state.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PopupSettings : UIPopup
{
	public Toggle toggleSound;
	public Toggle toggleMusic;
	public Toggle toggleAutoTarget;
	public Button Login;
	public Dropdown dropdownLanguage;

	void Start()
	{
		toggleSound.isOn = Global.userData.settingSound;
		toggleMusic.isOn = Global.userData.settingMusic;
		toggleAutoTarget.isOn = Global.userData.settingAutoTarget;
		RefreshLoginButton();

		// Defaults to the first entry when no code matches the saved one; names follow
		// COUNTRY_CODES order.
		var currentLanguage = 0;
		int index = 0;
		List<string> names = new List<string>();
		foreach (var p in Util.COUNTRY_CODES)
		{
			names.Add(p.Value.name);
			if(p.Value.code == Global.userData.settingLanguage)
			{
				currentLanguage = index;
			}

			++index;
		}
		dropdownLanguage.AddOptions(names);
		dropdownLanguage.value = currentLanguage;
	}

	public void OnLanguageButtonChanged(int optionIndex)
	{
		var selected = dropdownLanguage.options[optionIndex].text;
		var languageInfo = Util.COUNTRY_CODES.Where(c => c.Value.name == selected);		
		// Matches by display name and acts only on exactly one match, so an unknown or shared name
		// changes nothing.
		if(languageInfo.Count() == 1)
		{
			Global.userData.settingLanguage = languageInfo.First().Value.code;
			UICommon.BroadcastMessage("OnLanguageChanged", null);
			Global.userData.Save();
		}		
	}

	private bool isConnected
	{
		get
		{
			// Connected means the stored user id is non-empty and equals the social platform's
			// current user id.
			return !string.IsNullOrEmpty(Global.userData.lastUserId) && Global.userData.lastUserId.Equals(Social.localUser.id);
		}
	}

	void RefreshLoginButton()
	{
		UICommon.SetLabel(transform, "NickName", "Nickname : " + Global.userData.lastUserName);
		UICommon.SetLabel(transform, "UserId", "Id : " + Global.userData.uid);
		
		if(isConnected)
		{
			Login.transform.Find("Label").GetComponent<Text>().text = "Connected";
			Login.transform.Find("On").gameObject.SetActive(true);
		}
		else
		{
			Login.transform.Find("Label").GetComponent<Text>().text = "Login";
			Login.transform.Find("On").gameObject.SetActive(false);
		}
	}
	public void OnLoginSuccess()
	{
		RefreshLoginButton();
	}
	public void OnToggleSound()
	{
		Global.userData.settingSound = toggleSound.isOn;
		Global.userData.Save();
		App.instance.ApplySettings();
	}
	public void OnToggleMusic()
	{
		Global.userData.settingMusic = toggleMusic.isOn;
		Global.userData.Save();
		App.instance.ApplySettings();
	}
	public void OnToggleAutoTarget()
	{
		Global.userData.settingAutoTarget = toggleAutoTarget.isOn;
		Global.userData.Save();
		App.instance.ApplySettings();
	}
	public void OnRateThis()
	{		
		UIMainMenu.OpenRateThisUrl();
	}
	public void OnLogin()
	{
		// When connected, shows achievements; before login it logs in, and after login it connects
		// through PopupLogin.
		if (isConnected) 
		{
			Social.ShowAchievementsUI ();
		} 
		else if (!App.isLogin) 
		{
			App.Login ();
		} 
		else 
		{
			PopupLogin.Connect ();
		}
	}

	public void OnSocialAuthenticated()
	{
		PopupLogin.Connect();
	}

	public void OnRestorePurchase()
	{
		IAP.RestorePurchases();
	}
}
