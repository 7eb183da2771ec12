/*
 * Fills one ranking row from a RANKING_ITEM. It marks '+' and '^' in the unit name with rich-text
 * markup, shows a top-rank badge only for ranks that have a sprite, hides the flag when no sprite
 * exists for the country, and places the stars relative to the name width.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UIRankingItem : MonoBehaviour {
	public Text rank;
	public Text nickName;
	public Text unitName;
	public GameObject stars;
	public Text score;
	public Text region;
	public Image flag;
	public Image topRank;
	public Sprite[] topRankImages;
	public GameObject youObject;

	public void Setup(RANKING_ITEM r, bool isYours)
	{
		rank.text = r.rank.ToString();
		nickName.text = r.nickname;

		string unitname = r.unitname;
		if(unitname.LastIndexOf('+') != -1)
		{
			unitname = unitname.Replace("+", "<color=magenta><size=25>+") + "</size></color>";
		}

		if(unitname.LastIndexOf('^') != -1)
		{
			unitname = unitname.Replace("^", "<color=#FFE100FF><size=25>▲") + "</size></color>";
		}

		unitName.text = unitname;
		score.text = r.score.ToString();
		region.text = r.region;

		// A badge exists only for ranks 1..topRankImages.Length; e.g. with three images, rank 4
		// hides the badge.
		if(1 <= r.rank && r.rank <= topRankImages.Length)
			topRank.sprite = topRankImages[r.rank-1];
		else
			topRank.enabled = false;

		if(isYours && youObject) {
			youObject.SetActive(true);
		}

		var flagSprite = PrefabHolder.instance.GetSprite(r.country);
		if(flagSprite != null)
			flag.sprite = flagSprite;
		else
			flag.enabled = false;

		// A null star count is treated as 0, and the stars are not moved then.
		int star = r.stars ?? 0;
		UICommon.AddStars(stars, star, false);
		if(star > 0)
		{
			var pos = stars.GetComponent<RectTransform>().anchoredPosition;
			// Offsets the stars by half the name's preferred width.
			pos.x = unitName.preferredWidth / 2;
			stars.GetComponent<RectTransform>().anchoredPosition = pos;
		}
	}
}
