/*
 * Base popup that shows and hides itself through "show" and "hide" Animator triggers and keeps a
 * static list of enabled popups. OnClose starts the hide animation and runs the one-shot close
 * callback; OnCloseAnimationEnd deactivates the popup and may destroy it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPopup : MonoBehaviour {
	public bool DestroyOnClose;
	public Action closeCallback;

	public bool CloseOutTouch = true;

	bool _isClosing;

	/// <summary>
	/// Holds every enabled popup: OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<UIPopup> popupList = new List<UIPopup>();

	public bool isClosing {
		get { return _isClosing; }
	}

	public virtual void OnBackButton()
	{
		OnClose();
	}

	protected void OnEnable()
	{
		popupList.Add(this);
	}

	protected void OnDisable()
	{
		popupList.Remove(this);
		_isClosing = false;
	}

	protected virtual void OnShow(bool show)
	{

	}

	// UIPopup 감추고 보여주기
	public void Show(bool show)
	{
		Animator anim = GetComponent<Animator>();
		if(show) {
			_isClosing = false;
			gameObject.SetActive(true);
			anim.SetTrigger("show");
			StartCoroutine(StartShowAnimation());
		}
		else
		{
			_isClosing = true;
			// The hide trigger is only set on an active object; _isClosing is still marked either
			// way.
			if(gameObject.activeSelf)
				anim.SetTrigger("hide");
		}

		OnShow(show);
	}

	// 애니메이션 시작
	public IEnumerator StartShowAnimation()
	{
		var anim = GetComponent<Animator>();

		// Hack in to make repopulating on enable work.
		anim.speed = 0;

		yield return null;
		yield return null;

		anim.speed = 1;
	}

	public virtual void OnClose()
	{
		Show(false);

		if(closeCallback != null)
		{
			closeCallback();
			// Cleared after it runs, so each callback fires at most once per close.
			closeCallback = null;
		}
	}

	public virtual void OnCloseAnimationEnd()
	{
		gameObject.SetActive(false);
		if(DestroyOnClose)
			Destroy (gameObject);
	}
}
