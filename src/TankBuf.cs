/*
 * Tracks timed buffs as a synchronized list of item ids and keeps one spawned effect per active
 * buff. AddBuf adds the id and schedules its removal after the given time through InvalidateBuf.
 * Clients react through the list callback set in OnStartClient, which reconciles dicEffects
 * against the list. Both paths notify sibling components through OnBufAdd and OnBufRemove
 * messages, which TankAI uses for the rapid reload.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Linq;
using System.Collections.Generic;

public class TankBuf : NetworkBehaviour {
	public enum Buf
	{
		damage = 11000, rapid = 11010, armoured = 11020, speed = 11030
	}
	SyncListInt m_bufs = new SyncListInt();
	/// <summary>
	/// Keyed by buff id; a null value records a buff whose item has no effect, so it is not spawned
	/// again.
	/// </summary>
	Dictionary<int, GameObject> dicEffects = new Dictionary<int, GameObject>();

	public bool isBufExists(Buf bufId) {
		return m_bufs.Contains ((int)bufId);
	}

	/// <summary>
	/// Ignores op and index and compares the whole list with dicEffects: ids without an entry get
	/// an effect, and entries no longer listed are unspawned. Removals are collected first because
	/// a dictionary can't change while enumerated.
	/// </summary>
	void BufChanged(SyncList<int>.Operation op, int itemIndex) {
		foreach (var bufId in m_bufs) {
			if (!dicEffects.ContainsKey (bufId)) {
				//spawn
				GameObject effect = null;
				var desc = Global.desc.getItem (bufId);
				if (desc != null && desc.buf_effect.Length > 0) {
					effect = GameManager.ShowEffect(transform.position, desc.buf_effect, false);
					if (effect)
						effect.GetComponent<ObjectConstraint>().target = gameObject.transform;

				}
				dicEffects [bufId] = effect;
				SendMessage ("OnBufAdd", bufId, SendMessageOptions.DontRequireReceiver);
			}
		}


		IList<int> removed = null;
		foreach (var pair in dicEffects) {
			if (m_bufs.IndexOf (pair.Key) < 0) {
				//destroy
				if (pair.Value != null) {
					SpawnManager.instance.UnSpawnObject(pair.Value);
				}

				if (removed == null) removed = new List<int> ();
				removed.Add (pair.Key);
			}
		}
		if (removed != null) {
			
			foreach (var bufId in removed) {
				dicEffects.Remove (bufId);
				SendMessage ("OnBufRemove", bufId, SendMessageOptions.DontRequireReceiver);
			}
		}

	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		this.m_bufs.Callback = new SyncList<int>.SyncListChanged (BufChanged);
	}

	internal void Clear()
	{
		m_bufs.Clear ();
	}
	void OnDisable() {
		Clear ();

		foreach (var key in dicEffects.Keys) {
			if (dicEffects [key] != null) {
				SpawnManager.instance.UnSpawnObject (dicEffects [key]);
			}
		}
		dicEffects.Clear ();
	}


	/// <summary>
	/// Adding an id twice keeps two list entries; the first expiry removes one, so the buff lasts
	/// until the second expires.
	/// </summary>
	public void AddBuf(int itemId, float time) {
		m_bufs.Add (itemId);
		SendMessage ("OnBufAdd", itemId, SendMessageOptions.DontRequireReceiver);
		StartCoroutine (InvalidateBuf (itemId, time));
	}

	IEnumerator InvalidateBuf(int itemId, float delay) {
		yield return new WaitForSeconds (delay);
		m_bufs.Remove (itemId);
		SendMessage ("OnBufRemove", itemId, SendMessageOptions.DontRequireReceiver);
	}
}
