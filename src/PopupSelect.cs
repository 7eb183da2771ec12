/*
 * Builds an endlessly wrapping horizontal strip of selectable unit cards and snaps the scroll to
 * whichever card is centred. SetupCards lays the cards out and positions the strip on the selected
 * or last-used unit. Each Update recycles edge cards in UpdateScroll and derives the centred card
 * from the scroll offset. It then updates highlight and sound in UpdateSelection, eases toward
 * that card and deactivates off-range cards in UpdateCull. The static selectedUnit and
 * selectedUnitId publish the choice and survive rebuilds.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PopupSelect : MonoBehaviour {	
	public AudioClip selectChange;
	public AudioClip selectChangeLocked;

	public GameObject content;
	
	// Dependent on unitCard width and anchoring variables.
	const int GAP = 10;
	/// <summary>
	/// One card width plus GAP, the step between card positions.
	/// </summary>
	float unitCardWidth;	
		
	[HideInInspector] public static GameObject selectedUnit;
	public const int INITIAL_ID = 100;	

	GameObject previousSelected;	
	GameObject snapObject;
	float currentVelocity;

	List<GameObject> uiObjects = new List<GameObject>();
	/// <summary>
	/// Mutes the change sound for the first selection after start.
	/// </summary>
	bool firstSound = true;
	
	public void Start()
	{
		unitCardWidth = PrefabHolder.instance.GetPrefab("SelectUnitCard").GetComponent<RectTransform>().rect.width + GAP;	
		Refresh();
	}

	void Clear()
	{		
		foreach(var uiObject in uiObjects)
		{
			GameObject.Destroy(uiObject);
		}

		uiObjects = new List<GameObject>();
	}

	void Refresh()
	{
		Clear();
		SetupCards(content, ref uiObjects);
	}
	
	public void OnChange()
	{
		Refresh();
	}

	public void OnLoginSuccess()
	{
		Refresh();
	}

	public void OnCardsChanged()
	{
		Refresh();
	}

	public void OnInventoryChanged()
	{
		Refresh();
	}

	public void SetupCards(GameObject content, ref List<GameObject> uiObjects)
	{
		int i = 0;
		var list = GetSelectables();
		Vector3 controlObjectPosition = Vector3.zero;
		foreach (var d in list)
		{
			if (d.parent_id == -1 && d.isLocked) // hidden hero hide if not unlocked yet.
			{
				continue;
			}

			// Card i sits at i * unitCardWidth + GAP; with a 200-wide card the step is 210, so
			// card i = 3 is at 640.
			var pos = new Vector3(i * unitCardWidth + GAP, 0, 0);
			var copy = Instantiate(PrefabHolder.instance.GetPrefab("SelectUnitCard"), pos, Quaternion.identity);
			copy.transform.SetParent(content.transform, false);
			var card = copy.GetComponent<UnitCard>();
			card.Setup(d.id, true);
			uiObjects.Add(copy);
			copy.name = d.name;

			++i;
			// Because && binds tighter than ||, the INITIAL_ID card counts only when nothing
			// matched earlier. The selected id, or the saved last unit when none is selected,
			// overrides any earlier match.
			if (d.id == INITIAL_ID && controlObjectPosition == Vector3.zero
				|| (selectedUnitId == d.id || (selectedUnitId == -1 && Global.userData.lastUnitId == d.id))) // logged unit or selected unit
			{
				controlObjectPosition = pos;
			}
		}

		content.GetComponent<RectTransform>().sizeDelta = new Vector2(i * unitCardWidth + GAP, 0);
		// Shifts the strip so the chosen card lands at 960; the card at 640 gives 960 - 640 + 10 =
		// 330.
		controlObjectPosition.x = 960 - controlObjectPosition.x + GAP;
		content.GetComponent<RectTransform>().anchoredPosition = controlObjectPosition;
	}

	public static Description[] GetSelectables()
	{
		// Returns units with parent 0, plus parent -1 units that are flagged locked.
		return Global.desc.stat.Where(c => c.parent_id == 0 || (c.parent_id == -1 && c.locked)).ToArray();
	}

	public static Description[] GetUnitsByTier(int tier)
	{
		return Global.desc.stat.Where(c => c.tier == tier && !c.isNPC).ToArray();
	}

	void UpdateScroll(RectTransform rect)
	{
		// When the left view edge passes the first card, the last card moves in front of it; when
		// the right side, 1920 on, nears the last card, the first moves behind it. This wraps the
		// strip, at most one card per side per frame.
		if (-rect.anchoredPosition.x < uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x)
		{
			float edge = (uiObjects[0].GetComponent<RectTransform>().anchoredPosition.x);
			GameObject move = uiObjects.Last();
			uiObjects.Remove(move);
			uiObjects.Insert(0, move);
			Vector2 pos = move.GetComponent<RectTransform>().anchoredPosition;
			pos.x = edge - unitCardWidth;
			move.GetComponent<UnitCard>().MovePosition(pos);
		}
		if (-rect.anchoredPosition.x + 1920 - unitCardWidth > uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x)
		{
			float edge = uiObjects.Last().GetComponent<RectTransform>().anchoredPosition.x;
			GameObject move = uiObjects.First();
			uiObjects.Remove(move);
			uiObjects.Add(move);
			Vector2 pos = move.GetComponent<RectTransform>().anchoredPosition;
			pos.x = edge + unitCardWidth;
			move.GetComponent<UnitCard>().MovePosition(pos);
		}
	}

	public void Update()
	{
		// While any popup is open, the strip does not scroll, select or snap.
		if (UIPopup.popupList.Count > 0)
		{
			return;
		}

		RectTransform rect = content.GetComponent<RectTransform>();
		
		UpdateScroll(rect);				

		bool touching = Input.GetMouseButton(0) || Input.touches.Length > 0;
		
		// selected selectUnitCard index.
		float centerOffset = (1920 + unitCardWidth) / 2 - rect.anchoredPosition.x - uiObjects.First().GetComponent<RectTransform>().anchoredPosition.x;
		// Gives the distance from the first card to the span's middle in card steps. With step
		// 210, offset -300 and the first card at 10, 1065 + 300 - 10 = 1355 gives index 6.
		int index = (int)(centerOffset / unitCardWidth);

		if (index < 0 || index >= uiObjects.Count)
		{
			Debug.LogErrorFormat("select index error {0} : {1}", index, unitCardWidth);
			return;
		}

		selectedUnit = uiObjects[index];
				
		if (previousSelected != selectedUnit)
		{
			UpdateSelection(touching);
		}

		// Stored each frame so SetupCards can restore the strip to this unit after a rebuild.
		selectedUnitId = selectedUnit.GetComponent<UnitCard>().unitId;

		// Snapping runs only after release, easing the centred card to 960 with 0.2 smoothing
		// time.
		if (snapObject != null && !touching)
		{
			float target = 960 - snapObject.GetComponent<RectTransform>().anchoredPosition.x;
			float newPosX = Mathf.SmoothDamp(rect.anchoredPosition.x, target, ref currentVelocity, 0.2f);
			rect.anchoredPosition = new Vector3(newPosX, 0);
		}

		UpdateCull(rect);
	}

	private void LateUpdate()
	{
		// Keeps TankDesk horizontally aligned with the strip after scrolling.
		Transform t = GameObject.Find("TankDesk").transform;
		Vector3 pos = t.position;
		pos.x = content.transform.position.x;
		t.position = pos;
	}

	private void UpdateSelection(bool touching)
	{
		if (selectChange != null)
		{
			if(!firstSound)
			{
				if (Global.desc.get(selectedUnit.GetComponent<UnitCard>().unitId).isLocked) 
				{
					GetComponent<AudioSource>().PlayOneShot(selectChangeLocked);
				}
				else
				{
					GetComponent<AudioSource>().PlayOneShot(selectChange);
				}				
			}

			firstSound = false;
		}

		if (previousSelected != null)
		{
			previousSelected.GetComponent<UnitCard>().SetHighlighted(false);
		}
		selectedUnit.GetComponent<UnitCard>().SetHighlighted(true);
		previousSelected = selectedUnit;
		snapObject = selectedUnit;
		
		// Remove Snap(Resume) When swipe to fast.
		var scroll = transform.Find("Scroll View").GetComponent<ScrollRect>();
		Vector2 velocity = scroll.velocity;
		// A slow, released fling keeps at most half its speed horizontally and loses vertical
		// motion, so (1000, 0) becomes (500, 0).
		if (velocity.magnitude < 2000f && !touching)
		{
			float velocityCap = velocity.magnitude * 0.5f;
			float x = Mathf.Max(Mathf.Min(velocity.x, velocityCap), -velocityCap);
			scroll.velocity = new Vector2(x, 0);
		}
	}

	private void UpdateCull(RectTransform rect)
	{
		foreach (var each in uiObjects)
		{
			var card = each.GetComponent<UnitCard>();
			float x = each.GetComponent<RectTransform>().anchoredPosition.x;
			// Cards within one step beyond either side of the 1920 span stay active, along with
			// their targets; the others are deactivated.
			if ((-rect.anchoredPosition.x - unitCardWidth < x) &&
				 (x < -rect.anchoredPosition.x + 1920 + unitCardWidth))
			{
				each.SetActive(true);
				card.ActivateTarget(true);
			}
			else
			{
				each.SetActive(false);
				card.ActivateTarget(false);
			}
		}
	}

	/// <summary>
	/// With nothing selected the unit counts as locked; otherwise the card's lock overlay decides.
	/// </summary>
	public static bool isSelectedUnitLocked { get {
			if(selectedUnit == null)
			{
				return true;
			}
			var cardInfo = selectedUnit.GetComponent<UnitCard>();
			return cardInfo.lockObject.activeSelf;
	} }

	/// <summary>
	/// A value of -1 means no selection yet, so SetupCards falls back to the saved last unit.
	/// </summary>
	[HideInInspector] public static int selectedUnitId = -1;
}
