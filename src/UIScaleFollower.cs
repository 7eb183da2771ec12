/*
 * Copies the scale of the "UI" object onto this object once, at start.
 */
using UnityEngine;

public class UIScaleFollower : MonoBehaviour {

	// Use this for initialization
	void Start () {
		RectTransform rect = GameObject.Find("UI").GetComponent<RectTransform>();
		transform.localScale = rect.transform.localScale;
	}
}
