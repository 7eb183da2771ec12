/*
 * Shows one unit's detail panel and a tech tree of every unit from that unit's country. Setup
 * stores the unit in the static field, fills the stat, flag, class and kill/death labels, rebuilds
 * the tree only when the country changes, and refreshes upgrade marks. DisplayTree places cards by
 * tier and row into dicPositions, and SetupTechtree then draws a curved arrow from each parent
 * card to its child. SetScrollbarPosition and Update ease the scroll view toward the selected card
 * along the curve ac, and inventory, card and login events re-run Setup for the stored unit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;
using System;
using System.Linq;

public class PopupDetail : UIPopup
{
	public Image flagImage;
	public GameObject content;
	public Button promoteButton;
	public Text promotePrice;
	public Button enchantButton;
	public GameObject goldBonus;
	/// <summary>
	/// Selected unit id, shared by all instances; Setup must set it before the detail and tree
	/// steps read it.
	/// </summary>
	[HideInInspector] public static int unit;
	string currentCountry = string.Empty;
	Dictionary<int, int> displayedUnit;

	int[] tierDisplayLine;
	const int GAP = 10;
	const int GAP_BORDER = 20;
	const int GAP_X = 80;
	const int GAP_Y = 20;
	float cardWidth;
	float cardHeight;

	/// <summary>
	/// Top-left position of each placed card by unit id, read by the arrow drawing and by
	/// SetScrollbarPosition.
	/// </summary>
	Dictionary<int, Vector2> dicPositions = new Dictionary<int, Vector2>();
	public GameObject enchantableObject;
	public GameObject promotableObject;

	public AnimationCurve ac;
	Vector2 initialScroll = new Vector2();
	Vector2 targetScroll = new Vector2();
	float targetingTimer = 0.0f;

	void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(DeactivateAll());
	}

	IEnumerator DeactivateAll()
	{
		// Waits one frame so cards added during the enabling frame are found too.
		yield return null;
		UnitCard[] cards = content.GetComponentsInChildren<UnitCard>();
		foreach(UnitCard card in cards)
		{
			// The selected card is toggled on and scrolled to; every other card has its target
			// marker turned off.
			if (card.unitId == unit)
			{
				card.GetComponent<Toggle>().isOn = true;
				SetScrollbarPosition(card.unitId);
			}
			else
				card.ActivateTarget(false);

			card.RefreshNewTag();
			card.SetLocked();
			card.RefreshUpgradable();
		}
	}

	public void Setup(int unitId)
	{
		unit = unitId;
		GameObject mainCanvas = GameObject.Find("UI");
		transform.SetParent(mainCanvas.transform, false);
		GetComponent<UnitCard>().Setup(unitId, true);
		SetupDetailInfo();
		SetupTechtree();
		RefreshUpgradables();
	}

	public void ClearTechtree()
	{
		foreach(var card in content.GetComponents<UnitCard>())
			Pool.Release(card.gameObject);
		UICommon.ClearChildren(content);
	}

	public void SetupTechtree()
	{
		string country = Global.desc.get(unit).country;
		// Same country: the existing cards stay, so switching units inside one tree only changes
		// selection and details.
		if (currentCountry == country) return;
		currentCountry = country;

		ClearTechtree();
		displayedUnit = new Dictionary<int, int>();
		int maxTier = Global.desc.stat.Max(x => x.tier);
		// Sized maxTier + 1 because DisplayTree indexes it by tier number, not tier - 1.
		tierDisplayLine = new int[maxTier + 1];


		GameObject original = PrefabHolder.instance.GetPrefab("TechTreeCard");
		// Width includes GAP, so the visible right edge of a card is x + cardWidth - GAP.
		cardWidth = original.GetComponent<RectTransform>().rect.width + GAP;
		cardHeight = original.GetComponent<RectTransform>().rect.height;

		IOrderedEnumerable<Description> countryDescList = Global.desc.stat.Where(d => d.country == country).OrderBy(d => d.tier);
		dicPositions = new Dictionary<int, Vector2>();

		int maxLine = 0;
		foreach(Description desc in countryDescList)
		{
			int curTierDisplayLine = 0;
			if (!displayedUnit.ContainsKey(desc.id))
				DisplayTree(desc, ref curTierDisplayLine);
			maxLine = Math.Max(curTierDisplayLine, maxLine);
		}
		UnitCard[] cards = content.GetComponentsInChildren<UnitCard>();
		foreach(UnitCard card in cards)
		{
			// An arrow is drawn only when both the card and its parent have a position in this
			// tree.
			if (!dicPositions.ContainsKey(card.unitId))
				continue;
			Description desc = Global.desc.get(card.unitId);
			if (!dicPositions.ContainsKey(desc.parent_id))
				continue;
			Vector2 start = dicPositions[card.unitId];

			float thickness = 30;
			VectorLine line = new VectorLine("PathLine", new List<Vector2>(100), thickness, LineType.Continuous, Joins.Fill);
			Vector2 end = dicPositions[desc.parent_id];
			// end is the parent card's right edge with y made positive, and the arrow points are
			// relative to it. E.g. cardWidth 210 at x 20 gives end.x 220, so a tier-2 child at x
			// 310 gets points at x 70 and 40.
			end = new Vector2(end.x + cardWidth - GAP, -end.y);
			List<Vector2> newPointList = new List<Vector2>();

			newPointList.Add(new Vector2(0,0));
			newPointList.Add(new Vector2(30, 0));
			newPointList.Add(new Vector2(start.x - 20, -start.y) - end);
			newPointList.Add(new Vector2(start.x - 50, -start.y) - end);

			Bounds bounds = CalculateBounds(newPointList);

			line.endCap = "arrow";
			// MakeCurve reads the four points as anchor, control, anchor, control. The curve
			// therefore leaves the parent horizontally and arrives horizontally 20 units short of
			// the child card.
			line.MakeCurve(newPointList.ToArray());
			line.Draw();
			// Placed at the parent's right edge, half a card down. The y scale of -1 flips the
			// points, which were built with y growing downward, back into UI space.
			line.rectTransform.anchoredPosition = new Vector2(end.x, -end.y - 0.5f*cardHeight);
			line.rectTransform.sizeDelta = new Vector2(bounds.size.x, bounds.size.y + thickness * 2);
			line.rectTransform.localScale = new Vector3(1, -1, 0);
			line.rectTransform.SetParent(content.transform, false);
			line.rectTransform.anchorMax = line.rectTransform.anchorMin = new Vector2(0, 1);
		}
		if (content != null)
		{
			// E.g. maxTier 3 and cardWidth 210 give 3 * 290 + 40 - 80 = 830; there is no GAP_X
			// after the last column.
			float width = maxTier * (cardWidth + GAP_X) + GAP_BORDER * 2 - GAP_X;
			float height = maxLine * (cardHeight + GAP_Y) + GAP_BORDER * 2;
			content.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		}
	}

	void DisplayTree(Description desc, ref int maxLine)
	{
		int childrenMaxLine = 0;
		IEnumerable<Description> children = Global.desc.stat.Where(x => x.parent_id == desc.id);
		foreach(Description child in children)
			DisplayTree(child, ref childrenMaxLine);

		int currentLine = tierDisplayLine[desc.tier];
		// maxLine is handed back as one past the lowest row this subtree uses. E.g. a tier-1 unit
		// with two leaf children: the children take rows 0 and 1 of tier 2, so childrenMaxLine is
		// 2 and the parent spans rows 0..1, centred at row 0.5.
		maxLine = Math.Max(currentLine + 1, childrenMaxLine);
		tierDisplayLine[desc.tier] = maxLine;

		displayedUnit[desc.id] = 1;

		bool isLocked = false;

		Vector2 newPosition = Vector2.zero;
		newPosition.x = (desc.tier-1) * (cardWidth + GAP_X) + GAP_BORDER;
		float lineCenter = (currentLine + maxLine - 1) / 2.0f;
		newPosition.y = -lineCenter * (cardHeight + GAP_Y) -GAP_BORDER;

		dicPositions[desc.id] = newPosition;
		GameObject go = SpawnManager.instance.GetPool("TechTreeCard").GetFromPool(newPosition);

		// Local position is set before SetParent with worldPositionStays false, so it is kept as
		// the position inside content.
		go.transform.localPosition = newPosition;
		go.transform.SetParent(content.transform, false);
		UnitCard card = go.GetComponent<UnitCard>();
		card.Setup(desc.id, true);
		go.name = desc.name;
		if(isLocked && desc.isLocked)
			go.GetComponent<Button>().interactable = false;
		go.GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();
		if(desc.id == unit)
			go.GetComponent<Toggle>().isOn = true;
		
		card.RefreshUpgradable();

	}


	static Bounds CalculateBounds(List<Vector2> points)
	{
		Bounds bounds = new Bounds();
		foreach (Vector2 point in points)
			bounds.Encapsulate(point);
		return bounds;
	}

	public static int GetPromoteLevel(int unitId)
	{
		var itEquip = Global.userData.inventory.Where(e => Global.desc.getEquipment(e.eid).type == EQUIP_TYPE.PROMOTER
			&& e.mounted_in == unitId);
		return (itEquip.Count() > 0 ? Global.desc.getEquipment(itEquip.First().eid).stars : 0);

	}
	
	public static int GetEnchantLevel(int unitId)
	{
		RESPONSE_CARDS cardInfo = UnitCard.UnitCardInfo(unitId);
		return cardInfo.enchant;
	}
	
	public static int GetResearchLevel(int unitId)
	{
		RESPONSE_CARDS cardInfo = UnitCard.UnitCardInfo(unitId);
		return cardInfo.research;
	}

	void Refresh()
	{
		Setup(unit);
	}

	public static int GetPromoteGold(int star)
	{
		// Doubles per star: star 2 costs 4 * PROMOTE_GOLD.
		return (int)Math.Pow(2, star) * Global.userData.constants.PROMOTE_GOLD;
	}

	public static int GetUpgradeGold(int star)
	{
		return (int)Math.Pow(2, star) * Global.userData.constants.UPGRADE_GOLD;
	}

	//상세 정보 설정
	public void SetupDetailInfo()
	{
		Description desc = Global.desc.get(unit);

		if(flagImage != null)
		{
			// The flag sprite is loaded by country name; a missing sprite hides the image.
			Sprite flagSprite = Resources.Load("sprite/flags/" + desc.country, typeof(Sprite)) as Sprite;
			if (flagSprite != null)
			{
				flagImage.gameObject.SetActive(true);
				flagImage.sprite = flagSprite;
			}
			else
			{
				flagImage.gameObject.SetActive(false);
			}
		}

		if (desc.type == "H")
			UICommon.SetLabel(transform, "Class", "Heavy");
		else if (desc.type == "L")
			UICommon.SetLabel(transform, "Class", "Light");
		else if (desc.type == "M")
			UICommon.SetLabel(transform, "Class", "Medium");
		else if (desc.type == "D")
			UICommon.SetLabel(transform, "Class", "Destroyer");
		else if (desc.type == "S")
			UICommon.SetLabel(transform, "Class", "SPG");

		int enchantLv = GetEnchantLevel(unit);
		// Each slider gets the base stat, the stat adjusted by equipment, promote, enchant or
		// research level, and the global min/max range.
		UICommon.SetSliderValue(transform, "HP", desc.HP, desc.RealHP(GetEquipmentLevel(desc.id, EQUIP_TYPE.ARMOR)), Global.desc.minMax.HP);
		UICommon.SetSliderValue(transform, "DAMAGE", desc.DPM, desc.RealDPM(GetEquipmentLevel(desc.id, EQUIP_TYPE.RELOADER), enchantLv), Global.desc.minMax.DPM);
		UICommon.SetSliderValue(transform, "SPEED", desc.SPEED, desc.RealSPEED(GetPromoteLevel(desc.id)), Global.desc.minMax.SPEED);
		UICommon.SetSliderValue(transform, "ARMOR", desc.DEF, desc.RealDef(), Global.desc.minMax.DEF);
		UICommon.SetSliderValue(transform, "PENETRATION", desc.PEN, desc.RealPEN(GetResearchLevel(unit)), Global.desc.minMax.PEN);

		if(Global.userData.unitStat.ContainsKey(desc.id))
		{
			UnitStatistics info = Global.userData.unitStat[desc.id];
			UICommon.SetLabel(transform, "Kill/Value", info.kill.ToString());
			UICommon.SetLabel(transform, "Death/Value", info.death.ToString());
			// E.g. 7 kills and 2 deaths show 3.5; zero deaths shows N/A instead of dividing by
			// zero.
			string kd = (info.death == 0 ? "N/A" : string.Format("{0:0.0}", ((float)info.kill / (float)info.death)));
			UICommon.SetLabel(transform, "KD/Value", kd);
		}
		else
		{
			UICommon.SetLabel(transform, "Kill/Value", "0");
			UICommon.SetLabel(transform, "Death/Value", "0");
			UICommon.SetLabel(transform, "KD/Value", "N/A");
		}

		UICommon.SetLabel(transform, "Max Speed", string.Format("{0:0.0}", desc.max_speed));
		UICommon.SetLabel(transform, "range", string.Format("{0:0.0}", desc.range));
		UICommon.SetLabel(transform, "Sight", string.Format("{0:0.0}", desc.sight));
		UICommon.SetLabel(transform, "Reload", string.Format("{0:0.0}", desc.reload_speed));
		UICommon.SetLabel(transform, "Rotation", string.Format("{0:0.0}", desc.rotation_speed));

		if(goldBonus)
		{
			goldBonus.SetActive(desc.gold_bonus > 0);
			Text goldBonusText = goldBonus.GetComponentInChildren<Text>();
			if(goldBonusText)
			{
				goldBonusText.text = "+" + desc.gold_bonus + "%";
			}
		}
		// Promote
		int promoteLevel = GetPromoteLevel(unit);
		bool isAllEquipped = PopupDetail.isAllEquipped(unit, promoteLevel);

		// Promotion is offered only when every equipment type is mounted at the current promote
		// level.
		promotableObject.SetActive(isAllEquipped);

		bool isEnchantable = enchantLv < GameConst.MAX_ENCHANT_LEVEL;
		enchantButton.gameObject.SetActive(isEnchantable);


		// Enchant

		bool isEquipFullyPromoted = UnitCard.isEnchantable(unit);
		// These calls come after the enchant-level one, so the enchantable check decides the
		// button's visibility.
		enchantableObject.SetActive(isEquipFullyPromoted);
		enchantButton.gameObject.SetActive(isEquipFullyPromoted);

		enchantButton.interactable = desc.isUnlockedInTree;

	}

	public static bool isAllEquipped(int unitId, int promoteLevel)
	{
		bool isAllEquipped = true;
		// Stops at the first equipment type with no item mounted on the unit whose stars equal
		// promoteLevel exactly.
		for (int type = 0; type < (int)EQUIP_TYPE._EQUIP_MAX; ++type)
		{
			if (Global.userData.inventory.Where(e =>
				{
					Equipment equip = Global.desc.getEquipment(e.eid);
					return ((int)equip.type == type) && equip.stars == promoteLevel && e.mounted_in == unitId;
				}).Count() == 0)
			{
				isAllEquipped = false;
				break;
			}
		}
		return isAllEquipped;
	}

	public int GetEquipmentLevel(int unitId, EQUIP_TYPE type)
	{
		int promoteLevel = GetPromoteLevel(unitId);
		var equipInfo = Global.userData.inventory.Where(e => ((e.mounted_in == unitId) && (Global.desc.getEquipment(e.eid).type == type)));
		if (equipInfo.Count() == 0)
			return Math.Max(promoteLevel, 0);
		// Result is the higher of the promote level and the first mounted item's level, e.g.
		// promote 1 with armor level 3 gives 3. With nothing of that type mounted it is the
		// promote level, floored at 0.
		return Math.Max(promoteLevel, Global.desc.getEquipment(equipInfo.First().eid).level);
	}

	public override void OnClose()
	{
		base.OnClose();
        UICommon.BroadcastMessage("OnClosePopupDetail", null);
    }


	public void OnSelectUnit(int unitId)
	{
		Setup(unitId);
		SetScrollbarPosition(unitId);
	}

	void SetScrollbarPosition(int unitId)
	{
		// Throws if the unit has no placed card, so SetupTechtree must have run first.
		Vector2 position = dicPositions[unitId];
		Vector2 viewPortSize = content.transform.parent.GetComponent<RectTransform>().rect.size;
		Vector2 fullSize = content.GetComponent<RectTransform>().rect.size;

		// Half the viewport as a fraction of the content, so the card lands near the middle of the
		// view. E.g. content 1000 wide and viewport 500 give hGap 0.25, and a card at x 500 maps
		// to 0.5.
		float vGap = 0.5f * viewPortSize.y / fullSize.y;
		float hGap = 0.5f * viewPortSize.x / fullSize.x;

		targetScroll.x = Mathf.Clamp(Mathf.Lerp(-hGap, 1+hGap, (position.x) / fullSize.x), 0 , 1);
		// The vertical scrollbar runs from 1 at the top down to 0, and card y is negative, so this
		// mapping is reversed.
		targetScroll.y = Mathf.Clamp(Mathf.Lerp(1+vGap, -vGap, -(position.y) / fullSize.y), 0 , 1);

		targetingTimer = 0.0f;

		ScrollRect rect = GetComponentInChildren<ScrollRect>();
		initialScroll.x = rect.horizontalScrollbar.value;
		initialScroll.y = rect.verticalScrollbar.value;
	}

	void Update()
	{
		ScrollRect rect = GetComponentInChildren<ScrollRect>();

		float animationLength = ac.keys[ac.length - 1].time;
		if (targetingTimer < animationLength)
		{
			float curveTime = ac.Evaluate(targetingTimer / animationLength);
			rect.horizontalScrollbar.value = Mathf.Lerp(initialScroll.x, targetScroll.x, curveTime);
			rect.verticalScrollbar.value = Mathf.Lerp(initialScroll.y, targetScroll.y, curveTime);
			targetingTimer += Time.deltaTime;
		}
	}


	public void OnLogin()
	{
		App.Login();
	}

	public void OnLoginSuccess()
	{
		Refresh();
	}

	public void OnInventoryChanged()
	{
		// Refresh re-runs Setup; with the same country the tree is kept and its cards are
		// refreshed in place.
		Refresh();
		RefreshUpgradables();
	}

	public void OnCardsChanged()
	{
		Refresh();
		RefreshUpgradables();
	}

	void RefreshUpgradables()
	{
		UnitCard[] cards = content.GetComponentsInChildren<UnitCard>();
		foreach (UnitCard card in cards)
			card.RefreshUpgradable();
	}

	public void OnEnchant()
	{
		GameObject mainCanvas = GameObject.Find("UI");
		Transform popupTransform = mainCanvas.transform.Find("PopupEnchant");
		// Each sub-popup is found by name under the UI canvas, set up for the current unit and
		// shown; nothing happens if it is missing.
		if (popupTransform)
		{
			PopupEnchant popupEnchant = popupTransform.GetComponent<PopupEnchant>();
			popupEnchant.Setup(unit);
			popupEnchant.Show(true);
		}
	}

	public void OnResearch()
	{
		GameObject mainCanvas = GameObject.Find("UI");
		Transform popupTransform = mainCanvas.transform.Find("PopupResearch");
		if (popupTransform)
		{
			PopupResearch popup = popupTransform.GetComponent<PopupResearch>();
			popup.Setup(unit);
			popup.Show(true);
		}
	}

	public void OnPromote()
	{
		GameObject mainCanvas = GameObject.Find("UI");
		Transform popupTransform = mainCanvas.transform.Find("PopupPromote");
		if (popupTransform)
		{
			PopupPromote popup = popupTransform.GetComponent<PopupPromote>();
			popup.Setup(unit);
			popup.Show(true);
		}
	}
}
