/*
 * Lets the player spend spare unit cards as research experience for one target unit, previewing
 * the outcome before committing. Setup stores the target, empties selectedCards and rebuilds the
 * pooled grid through SetupCards. The add and remove handlers change per-unit counts, and
 * RefreshAfterStatus recomputes the target experience and gold price. Interpolate animates toward
 * those targets, calling Refresh each step to redraw level, sliders and price. OnResearch posts
 * the selection and opens a promotion popup if the level rose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class PopupResearch : UIPopup {
	/// <summary>
	/// For each unit id, count is how many copies are chosen; selectedObject is the chosen-row card
	/// and exists only while count is above zero.
	/// </summary>
	class SelectInfo {
		public int count;
		public GameObject cardObject;
		public GameObject selectedObject;
	}

	public Text descriptionText;
	public Button researchButton;
	public Text researchPrice;
	public GameObject contents;
	public GameObject contentsSelected;
	public Slider sliderBefore;
	public Slider sliderAfter;
	public Text levelText;
	public Text expText;
	public Text maxText;

	int unitId;

	/// <summary>
	/// currentExp and currentPrice are the animated values on screen; newExp and newPrice are the
	/// targets they move toward.
	/// </summary>
	int currentExp;
	int currentPrice;
	int newExp;
	int newPrice;

	Dictionary<int, SelectInfo> selectedCards = new Dictionary<int, SelectInfo>();
	
	void Clear()
	{			
		foreach(var card in contents.GetComponentsInChildren<UnitCard>())
		{
			Pool.Release(card.gameObject);
		}

		foreach(var card in contentsSelected.GetComponentsInChildren<UnitCard>())
		{
			Pool.Release(card.gameObject);
		}
	}

	void SetupCards()
	{
		Clear();
		Vector2 size = PrefabHolder.instance.GetPrefab("ResearchCard").GetComponent<RectTransform>().sizeDelta;
		if(Global.userData == null) return;
		// Lists non-NPC units with at least one owned copy, ordered by rarity and then tier.
		var list = Global.desc.stat.Where(d => !d.isNPC && UnitCard.UnitCardInfo(d.id).count > 0).OrderBy(d => UnitCard.UnitCardInfo(d.id).count == 0).ThenBy(d=> d.rarity).ThenBy(d=> d.tier);

		foreach(var desc in list)
		{			
			GameObject copy = SpawnManager.instance.GetPool("ResearchCard").GetFromPool(Vector3.zero);
			copy.transform.SetParent(contents.transform, false);			
			var card = copy.GetComponent<UnitCard>();
			card.multiselectMode = UnitCard.MultiSelectMode.Add;
			card.Setup(desc.id, true);			
			
			// Add throws on a duplicate id, so selectedCards must be emptied first, which Setup
			// does before calling this.
			selectedCards.Add(desc.id, new SelectInfo { cardObject = copy, count = 0 });
			RefreshCount(desc.id);
		}
	}

	public void Setup(int unitId)
	{
		this.unitId = unitId;
		var card = GetComponentInChildren<UnitCard>(true);		
		card.Setup(unitId, true);		

		selectedCards.Clear();

		var cardInfo = UnitCard.UnitCardInfo(unitId);
		SetupCards();		
		sliderBefore.maxValue = Global.userData.RESEARCH_EXP_NEED(cardInfo.research);
		sliderBefore.value = cardInfo.exp;		
		
		currentExp = cardInfo.exp;
		currentPrice = 0;

		RefreshAfterStatus();
	}	
	
	public void OnResearch()
	{
		var cardInfo = UnitCard.UnitCardInfo(unitId);
		// Only positive counts are sent, as id to count; for example, two copies of unit 5
		// serialize to {"5":2}.
		var rData = selectedCards.Where(s=>s.Value.count > 0).ToDictionary(t=>t.Key, t=>t.Value.count);
		T1NetworkManager.PostCommand("/user/research.php", new { target = unitId, retual = JsonConvert.SerializeObject(rData) }, ()=>{

			var after = UnitCard.UnitCardInfo(unitId);

			// cardInfo is read before the request, so a different research level afterward means a
			// level was gained.
			if (cardInfo.research != after.research)
			{
				var prefab = PrefabHolder.instance.GetPrefab("PromotePopup");
				var popup = Instantiate(prefab, GameObject.Find("UI").transform, false);
				var cardAfter = popup.GetComponentInChildren<UnitCard>();
				cardAfter.Setup(unitId, true);
			}
		});
	}



	public void OnCardsChanged()
	{
		Setup(unitId);
	}

	public void OnSelectUnitAdd(int unitId)
	{
		// Uses the target newExp rather than the animated value, so quick repeated clicks see the
		// pending total; selection is refused once that target reaches the maximum level.
		int expAfter = newExp;
		var cardInfo = UnitCard.UnitCardInfo(this.unitId);
		int levelAfter = cardInfo.research;

		CalcLevelAfter(ref expAfter, ref levelAfter);

		if (levelAfter >= GameConst.MAX_RESEARCH_LEVEL)
		{
			return;
		}

		var card = selectedCards[unitId];
		// The first chosen copy spawns a remove-mode card in the chosen row; at zero,
		// OnSelectUnitRemove destroys it.
		if(card.count == 0)
		{
			GameObject copy = SpawnManager.instance.GetPool("ResearchCard").GetFromPool(Vector3.zero);
			copy.transform.SetParent(contentsSelected.transform, false);
			var cardSelected = copy.GetComponent<UnitCard>();
			cardSelected.Setup(unitId, true);
			cardSelected.multiselectMode = UnitCard.MultiSelectMode.Remove;
			card.selectedObject = copy;
		}
		++card.count;
		selectedCards[unitId] = card;
		
		RefreshCount(unitId);
		RefreshAfterStatus();
	}

	public void OnSelectUnitRemove(int unitId)
	{
		var card = selectedCards[unitId];
		--card.count;
		
		if(card.count == 0)
		{
			GameObject.Destroy(card.selectedObject);
			card.selectedObject = null;
		}
		selectedCards[unitId] = card;

		RefreshCount(unitId);
		RefreshAfterStatus();
	}

	void RefreshCount(int unitId)
	{
		SelectInfo selectInfo = selectedCards[unitId];
		var card = UnitCard.UnitCardInfo(unitId);
		// Owned minus chosen: owning 3 with 1 chosen shows 2, and at 0 the button is disabled, so
		// no more than owned can be chosen.
		int remainCount = card.count - selectInfo.count;

		selectInfo.cardObject.GetComponent<UnitCard>().SetupCustomCount(remainCount);
		selectInfo.cardObject.GetComponent<Button>().interactable = (remainCount > 0);

		if (selectInfo.selectedObject)
		{
			selectInfo.selectedObject.GetComponent<UnitCard>().SetupCustomCount(selectInfo.count);
		}
	}

	void RefreshAfterStatus()
	{			
		var cardInfo = UnitCard.UnitCardInfo(unitId);
		int total = 0;

		var selDatas = selectedCards.Where(s=>s.Value.count > 0);
		// Experience is the stored value plus count times rarity experience per unit; the price is
		// RESEARCH_GOLD per copy, so 3 copies at 100 cost 300.
		newExp = cardInfo.exp;
		foreach(var data in selDatas)
		{			
			var desc = Global.desc.get(data.Key);
			newExp += data.Value.count * desc.rarity.ToExp();			
			total += data.Value.count;
		}			

		newPrice = Global.userData.constants.RESEARCH_GOLD * total;		

		// A coroutine cannot start on an inactive object, so a hidden popup jumps straight to the
		// targets.
		if (gameObject.activeSelf)
		{
			StartCoroutine(Interpolate(currentExp, newExp, currentPrice, newPrice));
		}
		else
		{
			currentExp = newExp;
			currentPrice = newPrice;
			Refresh();
		}
	}
	void Refresh()
	{
		int expAfter = currentExp;
		var cardInfo = UnitCard.UnitCardInfo(unitId);
		int levelAfter = cardInfo.research;

		CalcLevelAfter(ref expAfter, ref levelAfter);

		string msg = Global.desc.getStrings("ui.research_desc").text;
		descriptionText.text = string.Format(msg, GameConst.RESEARCH_PENETRATION_BONUS * levelAfter);

		levelText.text = "▲" + levelAfter;
		sliderAfter.maxValue = Global.userData.RESEARCH_EXP_NEED(levelAfter);
		sliderAfter.value = expAfter;

		bool max = levelAfter >= GameConst.MAX_RESEARCH_LEVEL;

		if (max)
		{
			sliderAfter.value = sliderAfter.maxValue;
		}

		maxText.gameObject.SetActive(max);

		// The before slider is shown only while the preview stays on the current level.
		sliderBefore.gameObject.SetActive(levelAfter == cardInfo.research);
		expText.text = string.Format("{0}/{1}", expAfter, Global.userData.RESEARCH_EXP_NEED(levelAfter));

		UICommon.SetupBuyButtonLabel(researchButton, researchPrice, currentPrice, Global.userData.resource.gold_balance);
	}

	/// <summary>
	/// Spends experience level by level until it falls short or the maximum is reached; level 2
	/// with 150, needing 100 then 200, ends at level 3 with 50.
	/// </summary>
	static void CalcLevelAfter(ref int expAfter, ref int levelAfter)
	{
		while (levelAfter < GameConst.MAX_RESEARCH_LEVEL && Global.userData.RESEARCH_EXP_NEED(levelAfter) <= expAfter)
		{
			expAfter -= Global.userData.RESEARCH_EXP_NEED(levelAfter);
			++levelAfter;
		}
	}

	IEnumerator Interpolate(int oldExp, int newExp, int oldPrice, int newPrice)
	{
		yield return StartCoroutine(Util.DoFade(0.5f, t =>
		{
			currentExp = (int)Mathf.Lerp(oldExp, newExp, t);
			currentPrice = (int)Mathf.Lerp(oldPrice, newPrice, t);

			Refresh();
		}));

		// Setting the exact targets after the fade makes the display end on them whatever the last
		// interpolation step produced.
		currentExp = newExp;
		currentPrice = newPrice;

		Refresh();
	}
}
