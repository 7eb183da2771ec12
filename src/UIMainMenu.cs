/*
 * Runs the main menu: it fetches the server list, measures ping per zone, fills the zone dropdown
 * and starts solo or online play through the NetworkManager singleton. QueryServer loads
 * serverList, an array of '_'-separated entries whose fields 1 to 4 hold the protocol major, IP,
 * port and zone, and retries every 5 s until an entry for the current protocol exists. After that,
 * RefreshServerDropdown builds zones, CheckPingLoop fills the shared ping queues, and
 * UpdateBestZone picks the lowest-ping zone. PlayOnline uses the saved zone, or bestZone when none
 * is saved, to pick a server. Login, IAP, card and roulette callbacks enable buttons and update
 * achievements.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UIMainMenu : MonoBehaviour
{
	public Texture2D lineTex;
	public Texture2D frontTex;

	public AudioSource lockedSound;
	public GameObject popupConnecting;
	public UIPopup popupAchievement;
	public PopupSettings popupSettings;
	public PopupInventory popupInventory;
	public PopupCards popupCards;
	public PopupShop popupShop;
	public PopupRanking popupRanking;
	public PopupDetail popupDetail;
	public PopupLogin popupLogin;
	public PopupRoulette popupRoulette;
	public PopupCardShop popupCardShop;

	public Button soloButton;
	public Button onlineButton;
	public Button inventoryButton;
	public Button cardsButton;
	public Button shopButton;

	public ServerListItem serverButton;
	public Button rouletteButton;
	public Slider rouletteCooltime;

	public Button cardShopButton;
	public Button mailboxButton;

	/// <summary>
	/// Null until a query parses, and set back to null when the text is not JSON; every reader
	/// checks for null first.
	/// </summary>
	static List<string> serverList;

	/// <summary>
	/// Static, so it survives menu reloads and the arrow end cap is registered only once per
	/// process.
	/// </summary>
	static bool initialized = false;
	/// <summary>
	/// Keyed by zone, not by IP, so every server in a zone feeds one queue; CheckPing keeps at most
	/// five samples in it.
	/// </summary>
	static Dictionary<string, Queue<int>> pings = new Dictionary<string, Queue<int>>();
	public static string currentServerString;

	public static string bestZone = string.Empty;
	/// <summary>
	/// Distinct zones in first-seen order; zone i appears at dropdown index i+1 because index 0 is
	/// Auto.
	/// </summary>
	public static string[] zones;

	/// <summary>
	/// Static because the IAP callbacks can fire before this menu exists; a later Start then
	/// applies the ad UI itself.
	/// </summary>
	static bool IAP_Initialized = false;

	void Awake()
	{
		if(!initialized)
		{
			Vectrosity.VectorLine.SetEndCap("arrow", Vectrosity.EndCap.Back, lineTex, frontTex);
		}

		initialized = true;
	}

	void Start()
	{
		App.StopGame();

		popupLogin.gameObject.SetActive(!T1NetworkManager.t1logined);

		GameObject UI = GameObject.Find("UI");
		GameObject fader = UI.transform.Find("Fader").gameObject;
		fader.SetActive(true);

		// A non-empty continue ticket resumes a game. Without the remove-ad purchase the rewarded
		// ad is played first; with it, play resumes at once.
		if(TankSetup.continueTicket.Length > 0)
		{
			if(!IAP.purchasedRemoveAd)
			{
				App.instance.PlayRewardedAd();
			}
			else
			{
				OnContinueAdPlayed();
			}
		}

		StartCoroutine(FadeIn(fader));
		SetupUI();

		if(IAP_Initialized)
			SetupUI_Ads();

		StartCoroutine(QueryServer());
		StartCoroutine(CheckPingLoop());
		StartCoroutine(UpdateRouletteCooltime());

		// Seeds the automatic zone with the last connected zone, until UpdateBestZone overwrites
		// it from ping data.
		bestZone = Global.userData.lastConnectedZoneIdStr;
		RefreshButtonInteractable();
	}

	/// <summary>
	/// Returns -1 for a zone that never answered, otherwise the mean of its kept samples truncated
	/// to int, e.g. 40, 45, 51 gives 45.
	/// </summary>
	public static int GetPing(string zone)
	{
		if(!pings.ContainsKey(zone))
			return -1;

		return (int)pings[zone].Average();
	}

	/// <summary>
	/// Every 2 s this starts a ping to each current-protocol server. Those pings finish later, so
	/// UpdateBestZone in the same pass sees results from earlier rounds only.
	/// </summary>
	public IEnumerator CheckPingLoop()
	{
		while(true)
		{
			if(serverList != null)
			{
				var cur = serverList.Where(c => c.StartsWith("t1_" + T1NetworkManager.T1_PROTOCOL_VER)).ToArray();
				foreach(var item in cur)
				{
					string[] parts = item.Split('_');
					StartCoroutine(CheckPing(parts[2], parts[4]));
				}

				if(cur.Count() > 0)
				{
					UpdateBestZone();
				}
			}

			yield return new WaitForSeconds(2.0f);
		}
	}

	public IEnumerator UpdateRouletteCooltime()
	{
		while(true)
		{
			// Fraction of the cooldown elapsed, clamped to 0..1; e.g. a 600 s cooldown with 300 s
			// passed gives 0.5, and the button stays disabled until it reaches 1.
			rouletteCooltime.value = Mathf.Clamp((Time.realtimeSinceStartup - App.lastRouletteAdPlayedTime) / App.ROULETTE_AD_COOLTIME, 0, 1);

			bool isRouletteCooled = rouletteCooltime.value == 1;
			rouletteButton.interactable = isRouletteCooled;

			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// Strict less-than keeps the earlier zone on ties; if no zone has a sample, bestZone ends up
	/// empty.
	/// </summary>
	void UpdateBestZone()
	{
		bestZone = string.Empty;
		int minPing = int.MaxValue;

		foreach(var zone in zones)
		{
			var ping = GetPing(zone);
			if(0 <= ping && ping < minPing)
			{
				minPing = ping;
				bestZone = zone;
			}
		}
	}

	public void OnServerButtonChanged()
	{
		int value = serverButton.GetComponent<Dropdown>().value;
		// Index 0 is Auto and maps to an empty zone, which GetZoneString treats as "use bestZone".
		string zone =  value == 0 ? string.Empty : zones[value - 1];

		Global.userData.lastZoneIdStr = zone;
		Global.userData.Save();

		serverButton.SetZoneIdOverride(zone);
	}

	IEnumerator CheckPing(string ip, string zone)
	{
		Ping ping = new Ping(ip);
		float time = Time.time;
		// Polls every 0.1 s for up to 5 s. A timeout or failure records nothing, so the zone keeps
		// its older samples.
		while(ping.isDone == false && Time.time < time + 5f)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if(ping.isDone && ping.time != -1)
		{
			if(!pings.ContainsKey(zone))
			{
				pings[zone] = new Queue<int>();
			}

			pings[zone].Enqueue(ping.time);
			while(pings[zone].Count > 5)
			{
				pings[zone].Dequeue();
			}
		}
	}

	public IEnumerator QueryServer()
	{
		WWW query = new WWW("https://t1.cyneria.com/servers.php");

		yield return query;

		string data = query.text;

		// Expects a JSON array of underscore-separated strings. A null result, or text that is not
		// JSON, leaves online play off and retries.
		try
		{
			serverList = JsonConvert.DeserializeObject<List<string>>(data);
		}
		catch(JsonException)
		{
			serverList = null;
		}

		// No entry for the current protocol: each entry with a higher major shows the update
		// prompt, and the query is retried.
		bool available = false;

		if(serverList != null)
		{
			var cur = serverList.Where(c => c.StartsWith("t1_" + T1NetworkManager.T1_PROTOCOL_VER)).ToArray();
			if(cur.Length > 0)
			{
				available = true;
			}
			else
			{
				foreach(var item in serverList)
				{
					int major = Convert.ToInt32(item.Split('_')[1]);
					if(major > T1NetworkManager.T1_PROTOCOL_VER)
					{
						string text = Global.desc.getStrings("ui.update").text;

						UICommon.ShowMessage(text, delegate() {
							OpenMarketUrl();
						}, false);
					}
				}
			}
		}

		if(available)
		{
			RefreshServerDropdown();

			onlineButton.interactable = true;
			// A pending reconnect ticket joins online play as soon as servers are known.
			if(TankSetup.reconnectTicket.Length > 0)
			{
				PlayOnline();
			}
		}
		else
		{
			// Retries recursively every 5 s until an entry for the current protocol appears.
			yield return new WaitForSeconds(5);
			StartCoroutine(QueryServer());
		}
	}

	public void OnContinueAdPlayed()
	{
		if(TankSetup.continueTicket.Length > 0)
		{
			if(TankSetup.continueTicketIsOnline)
				PlayOnline();
			else
				PlaySolo();
		}
	}

	void SetupUI()
	{
		GameObject UI = GameObject.Find("UI");
		UI.transform.Find("MenuPanel/DebugPanel").gameObject.SetActive(false);

		// The cafe button is shown only for a Korean system language.
		if(Application.systemLanguage != SystemLanguage.Korean)
			UI.transform.Find("MenuPanel/CafeButton").gameObject.SetActive(false);
	}

	void SetupUI_Ads()
	{
		GameObject UI = GameObject.Find("UI");
		GameObject button = UI.transform.Find("MenuPanel/RemoveAdsButton").gameObject;
		button.SetActive(!IAP.purchasedRemoveAd);

		App.HideBannerAd();
	}

	IEnumerator FadeIn(GameObject fader)
	{
		var image = fader.GetComponent<Image>();
		yield return StartCoroutine(Util.DoFade(0.5f, t=>{
			image.color = new Color(0, 0, 0, 1-t);
		}));

		fader.SetActive(false);
	}

	bool checkUnlockedUnit()
	{
		if(PopupSelect.isSelectedUnitLocked)
		{
			lockedSound.Play();

			string text = Global.desc.getStrings("ui.select_unlocked").text;
			UICommon.ShowMessage(text, null, false);

			return false;
		}

		return true;
	}

	public void OnInitializedIAP()
	{
		IAP_Initialized = true;

		SetupUI_Ads();
	}

	/// <summary>
	/// A failed IAP init is handled the same as a successful one, so the ad UI is still set up.
	/// </summary>
	public void OnInitializedIAPFailed()
	{
		IAP_Initialized = true;

		SetupUI_Ads();
	}

	public void OnLoginSuccess()
	{
		// Attendance is checked 1 s after login, not inside the login callback itself.
		Invoke("CheckAttendance", 1.0f);
		RefreshButtonInteractable();
	}

	public void OnClickPlaySolo()
	{
		if(checkUnlockedUnit())
		{
			Global.userData.lastUnitId = PopupSelect.selectedUnitId;
			Global.userData.Save();
	
			PlaySolo();
	
			// Disabled after hosting starts, which stops a second StartHost from a double tap.
			soloButton.interactable = false;
		}
	}

	static void PlaySolo()
	{
		currentServerString = "offline";

		NetworkManager NM = NetworkManager.singleton;
		NM.StartHost();
	}

	public void OnClickPlayOnline()
	{
		if(checkUnlockedUnit())
		{
			Global.userData.lastUnitId = PopupSelect.selectedUnitId;
			Global.userData.Save();
	
			PlayOnline();
		}
	}

	string GetZoneString()
	{
		// An empty saved zone means Auto, which falls back to the ping-chosen bestZone.
		if(Global.userData.lastZoneIdStr == string.Empty)
		{
			return bestZone;
		}
		else
		{
			return Global.userData.lastZoneIdStr;
		}
	}

	void PlayOnline()
	{
		if(null != serverList)
		{
			string currentZone = GetZoneString();
			// An unknown zone gives index -1, so the label becomes "Server0"; known zones match
			// the dropdown's "ServerN" text.
			int selIndex = System.Array.FindIndex(zones, w => w == currentZone);
			currentServerString = "Server" + (selIndex+1);

			// An empty zone string matches every current-protocol server, because EndsWith("") is
			// true.
			var cur = serverList.Where(c => c.StartsWith("t1_" + T1NetworkManager.T1_PROTOCOL_VER) && c.EndsWith(currentZone)).ToArray();
			if(cur.Length > 0)
			{
				// Reseeds from the current millisecond so repeated joins spread across the servers
				// of a zone.
				UnityEngine.Random.InitState(DateTime.Now.Millisecond);

				string[] parts = cur[UnityEngine.Random.Range(0, cur.Length)].Split('_');
				string ip = parts[2];
				int port = Convert.ToInt32(parts[3]);

				NetworkManager NM = NetworkManager.singleton;
				NM.networkAddress = ip;
				NM.networkPort = port;
				NM.StartClient();

				popupConnecting.SetActive(true);
				return;
			}
		}

		// Reached when there is no server list or no server matches the zone.
		string text = Global.desc.getStrings("ui.maintenance").text;
		UICommon.ShowMessage(text, null, false);
	}

	public void OnConnectFailed(int errorCode)
	{
		popupConnecting.SetActive(false);

		if(errorCode == T1NetworkManager.T1_BUSY)
		{
			string text = Global.desc.getStrings("ui.busy").text;
			UICommon.ShowMessage(text, null, false);
		}
		else
		{
			string text = Global.desc.getStrings("ui.maintenance").text;
			UICommon.ShowMessage(text, null, false);
		}

		// Reloads the server list after a failed connect, which may also rebuild the dropdown.
		StartCoroutine(QueryServer());
	}

	public void OnClickAchievement()
	{
		popupAchievement.Show(true);
	}

	public void OnClickSettings()
	{
		popupSettings.Show(true);
	}

	public void OnClickCafe()
	{
		Application.OpenURL("http://cafe.naver.com/cyneria");
	}

	public void OnClickFacebook()
	{
		Application.OpenURL("https://www.facebook.com/cyneria");
	}

	public static void OpenMarketUrl()
	{
		Application.OpenURL("market://details?id=com.cyneria.t1");
	}

	public static void OpenRateThisUrl()
	{
		Application.OpenURL("market://details?id=com.cyneria.t1");
	}

	public void OnClickInventory()
	{
		popupInventory.Show(true);
	}

	public void OnClickCards()
	{
		popupCards.Show(true);
	}

	public void OnClickShop()
	{
		popupShop.Show(true);
	}

	/// <summary>
	/// Only enables buttons. The shop also requires DISABLE_SHOP to be false.
	/// </summary>
	void RefreshButtonInteractable()
	{
		if(T1NetworkManager.t1logined)
		{
			inventoryButton.interactable = true;
			cardsButton.interactable = true;
			if(Global.userData.constants.DISABLE_SHOP == false)
			{
				shopButton.interactable = true;
			}

			cardShopButton.interactable = true;
			mailboxButton.interactable = true;
		}
	}

	// ranking
	public void OnShowRanking()
	{
		popupRanking.Show(true);
	}

	public void OnClickRanking()
	{
		PopupRanking.RequestRanking(
			0,
			() => {
				OnShowRanking();
			});
	}

	public void OnSelectUnit(int unitId)
	{
		if(!popupDetail.gameObject.activeSelf)
		{
			popupDetail.Show(true);
			popupDetail.Setup(unitId);
		}
	}

	void CheckAttendance()
	{
		var lastTime = Util.DateTimeFromUnixTime(Global.userData.lastAttendance);
		// Compares the local date, so any later day counts as a new attendance.
		if(DateTime.Now.Date != lastTime.Date)
		{
			Global.userData.lastAttendance = Util.UnixTimeNow();

			var ach1 = "achievement_attendance_i";
			var ach2 = "achievement_attendance_ii";
			// Unlock state is read before DoAchievement so that only a tier unlocked by this call
			// is announced, with the first tier preferred.
			bool ach1_unlocked = AchievementManager.IsUnlocked(ach1);
			bool ach2_unlocked = AchievementManager.IsUnlocked(ach2);

			AchievementManager.DoAchievement(ach1);
			AchievementManager.DoAchievement(ach2);

			if(!ach1_unlocked)
				AchievementManager.Notify(ach1);
			else if(!ach2_unlocked)
				AchievementManager.Notify(ach2);
		}
	}

	public void OnClickRoulette()
	{
		popupRoulette.Show(true);
	}

	public void OnRouletteAdPlayed()
	{
		T1NetworkManager.PostCommand(
			"/user/roulette.php",
			new iObject<int>(0),
			null);
	}

	public void OnRouletteReceived(T1NetworkManager.WebResponseType response)
	{
		if(!popupRoulette.gameObject.activeSelf)
		{
			popupRoulette.Show(true);
		}

		// The result is shown and the response applied only after the spin animation ends.
		popupRoulette.DoSpin(response.ROULETTE.Value, ()=>{
			popupRoulette.ShowResult(response);
			T1NetworkManager.instance.ProcessResponse(null, response);
		});
	}

	public void OnCardShop()
	{
		popupCardShop.Show(true);
	}

	void RefreshServerDropdown()
	{
		// Builds zones from field 4 of each current-protocol entry, one per zone, in first-seen
		// order.
		zones = serverList.Where(c => c.StartsWith("t1_" + T1NetworkManager.T1_PROTOCOL_VER)).GroupBy(c => c.Split('_')[4]).Select(c => c.First().Split('_')[4]).ToArray();

		var dpd = serverButton.GetComponent<Dropdown>();
		dpd.ClearOptions();

		var items = new List<Dropdown.OptionData>() {
			new Dropdown.OptionData("Auto", PrefabHolder.instance.GetSprite("Auto_na")),
		};

		int k=0;
		foreach(var zone in zones)
		{
			string text = "Server" + (k+1);
			// Sprites cycle through three: zone 4 reuses "Server1".
			var sprite = PrefabHolder.instance.GetSprite("Server" + ((k%3)+1));
			items.Add(new Dropdown.OptionData(text, sprite));

			k++;
		}

		dpd.AddOptions(items);

		int selIndex = System.Array.FindIndex(zones, w => w == Global.userData.lastZoneIdStr);
		// A saved zone that is no longer listed is reset to Auto in memory, without calling Save.
		if(selIndex == -1)
		{
			Global.userData.lastZoneIdStr = string.Empty;
			dpd.value = 0;
		}
		else
		{
			serverButton.SetZoneIdOverride(Global.userData.lastZoneIdStr);
			dpd.value = selIndex + 1;
		}
	}

	void RecalculateCollectAchievements()
	{
		// Counts cards per unit country. Every country in COUNTRY_NAMES gets a value, 0 when the
		// user has no cards from it.
		var countries = Global.userData.cards.GroupBy(v => Global.desc.get(v.unit_id).country).ToDictionary(g => g.Key, g => g.Count());
		foreach(var country in GameConst.COUNTRY_NAMES)
		{
			string id = AchievementManager.COLLECT + GameConst.GetAchievementCountryName(country);
			int count = 0;
			countries.TryGetValue(country, out count);
			Global.userData.achievements[id] = count;
		}
	}

	void OnCardsChanged()
	{
		RecalculateCollectAchievements();
	}

	void OnCardAdded()
	{
		RecalculateCollectAchievements();
	}
}
