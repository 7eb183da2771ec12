/*
 * Drives a tank's automatic targeting and firing and, for server-driven tanks, its movement toward
 * the target. A repeating one-second UpdateTargets call picks a target through SearchForTarget
 * and, when AI_Move is set, plans a NavMesh path toward it or stops once the target is close and
 * visible. Each FixedUpdate, on the side that controls the tank, rechecks line of sight and range,
 * recolors the target's marker, drops a target that stays unattackable past RETARGET_TIME, then
 * refills the clip and fires once the turret reports aim. Chosen targets are shared through the
 * targetId SyncVar, and TankBuf's rapid buff halves reload times and swaps the reload slider.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;
using UnityEngine.AI;
using UnityEngine.Profiling;

public class TankAI : NetworkBehaviour {
	UnityEngine.Transform myTransform;
	GameObject targetObject;


	TankMovement m_Movement;
	TankShooting m_Shooting;
	TankHealth m_Health;
	TankSetup m_Setup;

	public GameObject m_targetCanvas;
	public bool AI_Move = false;

	Slider currentReloadSlider;
	public Slider m_ReloadSlider;
	public Slider m_RapidReloadSlider;

	public List<Vector3> pathPoints = new List<Vector3>();

	//Reload
	float reloadedTime;
	/// <summary>
	/// Shots left in the current clip; refilled to desc.clip_size by Reset and CheckReload.
	/// </summary>
	int bullets;

    LayerMask aiLineCastMask;

	float unattackableTime = 0;

	/// <summary>
	/// Null means the target marker has not been colored yet for the current target.
	/// </summary>
	bool? lastAttackable;

	bool targetVisible;

    // Use this for initialization
    void Start() {
        // initialize layermask so it excludes invisible objects
        aiLineCastMask = ~(1 << LayerMask.NameToLayer("Invisible"));

        // Get the transform component
        this.myTransform = transform;

		// Get our TankMovement component
		m_Movement = GetComponent<TankMovement> ();
		m_Shooting = GetComponent<TankShooting> ();
		m_Health = GetComponent<TankHealth> ();

		// Reset assigns m_Setup, so it has to run before the m_Setup reads below.
		Reset ();

		// Check for a target every second
		InvokeRepeating ("UpdateTargets", 1.0f, 1.0f);

		// The reload slider is shown only when the prefab setup has a turret object.
		bool HasTurret = m_Setup.prefabSetup != null && m_Setup.prefabSetup.turretObject != null;

		m_ReloadSlider.gameObject.SetActive (HasTurret);

		currentReloadSlider = m_ReloadSlider;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this is (isServer &amp;&amp; AI_Move) || hasAuthority:
	/// the server drives AI tanks, and a client drives tanks it has authority over.
	/// </summary>
	bool _hasAuthority { get { return isServer && AI_Move || hasAuthority; } }

	void OnDisable() {
		AI_Move = false;
		ShowAimed (false);
	}

	public void Reset() {
		m_Setup = GetComponent<TankSetup> ();
		reloadedTime = 0f;
		bullets = m_Setup.desc.clip_size;

		SetRapidEffect (false);
	}
    /// <summary>
    /// Returns the object owning the first rigidbody hit, or null if nothing is hit or the hit
    /// collider has no rigidbody; the Invisible layer is masked out.
    /// </summary>
    private GameObject LineCast(Vector3 start, Vector3 end)
    {
        // start and end are at ground. LineCast must be done at tank's height.
        Vector3 offset = Vector3.up;

        RaycastHit hit;
        // RamCast to every object

        bool foundSomething = Physics.Linecast(start + offset, end + offset, out hit, aiLineCastMask);

        if (foundSomething && hit.rigidbody != null)
        {
            return hit.rigidbody.gameObject;
        }

        return null;
    }

	/// <summary>
	/// Returns radians from the fire point's height to the target's center plus half its box
	/// height, over the distance between the two tanks. Example: fire point y 1.5, target y 0, box
	/// height 2, distance 10 gives atan(-0.05), about -0.05.
	/// </summary>
	public float GetAngleOfElevation() {
		if (targetObject == null) return 0;
		var nowPos = m_Setup.prefabSetup.dummyFire.transform.position.y;
		var nextPos = targetObject.transform.position.y + 
			targetObject.GetComponent<BoxCollider>().size.y/2;
		var dist = (targetObject.transform.position - transform.position).magnitude;

		return Mathf.Atan((nextPos-nowPos)/(dist));
	}

    /// <summary>
    /// True only when the first rigidbody on the raised line is the target itself, so any other
    /// body in between counts as blocking.
    /// </summary>
    private bool IsVisible(GameObject target)
    {
        Vector3 end = target.transform.position;
        Vector3 start = transform.position;
		GameObject foundObject = LineCast(start, end);
		return foundObject == target;
    }

	/// <summary>
	/// Chooses which slider UpdateReloadSlider fills; the normal slider's active state is left
	/// unchanged.
	/// </summary>
	void SetRapidEffect(bool on) {
		currentReloadSlider = on ? m_RapidReloadSlider : m_ReloadSlider;
		m_RapidReloadSlider.gameObject.SetActive(on);
	}

	/// <summary>
	/// Reached by SendMessage from TankBuf when a buff is added or removed.
	/// </summary>
	void OnBufAdd(int bufId) {
		if (bufId == (int)TankBuf.Buf.rapid) {
			SetRapidEffect (true);
		}
	}

	void OnBufRemove(int bufId) {
		if (bufId == (int)TankBuf.Buf.rapid) {
			SetRapidEffect (false);
		}
	}

	void FixedUpdate() {

        // The reload display updates for every visible tank, before the authority check.
        if (m_Setup.isVisible) {
            // Show reload info
            UpdateReloadSlider();
        }

        // Do we control the tank?
        if (!_hasAuthority) return;
        if(!m_Health.IsAlive) return;

        if (targetObject != null)
        {
            // Are we in range?
            // Check again, because they can move out and back into range  
            targetVisible = IsVisible(targetObject);

            // Attackable needs both line of sight and a distance below desc.range.
            bool attackable = false;

			float distanceTo = (transform.position - targetObject.transform.position).magnitude;
            if (distanceTo < m_Setup.desc.range && targetVisible)
            {
                attackable = true;
            }

			// The marker on the target's own canvas is recolored only when attackability flips or
			// after clearTarget reset lastAttackable to null.
			if ((lastAttackable != attackable) || (lastAttackable == null)) {

				TankAI targetAI = targetObject.GetComponent<TankAI>();
				Renderer r = targetAI.m_targetCanvas.GetComponentInChildren<Renderer> (true);
				r.material.color = attackable ? Color.green : Color.red;

				lastAttackable = attackable;
			}

            if (!attackable)
            {
				// Inside FixedUpdate this adds the fixed step; at 0.02 s, about a hundred
				// consecutive unattackable steps pass the two-second limit and force a new search.
				unattackableTime += Time.deltaTime;
				if (unattackableTime > RETARGET_TIME)
                {
					clearTarget ();
                    SearchForTarget();
					unattackableTime = 0;
                }
            }
            else
            {
                unattackableTime = 0;
            }
        }

        // Both run even without a target; CheckAndFire does nothing in that case.
        CheckReload();
        CheckAndFire();
    }
	private const int RETARGET_TIME = 2;

	public void SetTankActive(bool active) {
		m_ReloadSlider.gameObject.SetActive(active);
	}

	/// <summary>
	/// Delay between shots inside a multi-shot clip; halved under the rapid buff, so 1 s becomes
	/// 0.5 s.
	/// </summary>
	float ClipReloadTime {
		get {
			float clipReload = m_Setup.desc.RealClipReload(m_Setup.GetEquipLevel(EQUIP_TYPE.RELOADER));
			return (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.rapid)? clipReload * 0.5f : clipReload);
		}
	}

	/// <summary>
	/// Delay to refill an emptied clip, also halved under the rapid buff.
	/// </summary>
	float ReloadTime {
		get {
			float reload = m_Setup.desc.RealReload(m_Setup.GetEquipLevel(EQUIP_TYPE.RELOADER));
			return (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.rapid)? reload * 0.5f : reload);
		}
	}

	void UpdateReloadSlider() {
		if (currentReloadSlider.gameObject.activeSelf) {
			// While shots remain in a multi-shot clip the short clip delay is shown, otherwise the
			// full reload. Example: 1.5 s after a shot with a 3 s delay, progress is 0.5.
			float reload = (m_Setup.desc.clip_size > 1 && bullets > 0? ClipReloadTime : ReloadTime);
			float interval = Time.time - m_Shooting.LastFireTime;
			float progress = interval / reload;

			currentReloadSlider.value = progress;
		}
	}

	public GameObject GetTarget() {
		return targetObject;
	}
	/// <summary>
	/// The local player's own tank searches only with auto-target enabled. A new target is sought
	/// only when none is held; otherwise a dead target is just dropped.
	/// </summary>
	void SearchForTarget() {
		if (GameManager.s_Instance == null) return;
		if (gameObject == GameManager.GetMyObject() && !Global.userData.settingAutoTarget) return;

		if (targetObject == null) {
			float sight = m_Setup.desc.sight;
			int layerMask = 1 << LayerMask.NameToLayer ("Players");

			Collider[] colliders = Physics.OverlapSphere (myTransform.position, 
				sight, layerMask);
			// Candidates exclude this tank, dead or invincible tanks, and any tank when both it
			// and this tank have teamId 1.
			var sortedArray = Array.FindAll(colliders, c => 
				c.gameObject != gameObject && c.GetComponent<TankHealth>().IsAlive &&
    !c.GetComponent<TankHealth>().isInvincibleTime() && !(c.GetComponent<TankSetup>().teamId == 1 && m_Setup.teamId == 1))
				    .ToArray();
			
			// Sort tanks by each's distance.
			Array.Sort(sortedArray,
				delegate(Collider a, Collider b) {
					// Primary : add Visible order
					bool aVisible = IsVisible(a.gameObject);
					bool bVisible = IsVisible(b.gameObject);

					if (aVisible && !bVisible) {
						return -1;
					}
					if (bVisible && !aVisible) {
						return 1;
					}

					// Primary : lock NPC order
					bool aIsNPC = a.GetComponent<TankSetup> ().desc.isNPC;
					bool bIsNPC = b.GetComponent<TankSetup> ().desc.isNPC;

					if (!aIsNPC && bIsNPC)
						return -1;
					if (aIsNPC && !bIsNPC)
						return 1;

					// Lock by distance order

					float distanceA = (a.transform.position - transform.position).sqrMagnitude;
					float distanceB = (b.transform.position - transform.position).sqrMagnitude;
					if (distanceA < distanceB) {
						return -1;
					}
					if (distanceA > distanceB) {
						return 1;
					}
					return 0;
				});

			if (sortedArray.Length > 0) {
				// If there stops exists any free tank, lock-on to target
				setTarget (sortedArray [0].gameObject);
			}
		} else {
			// target exists
			if (!targetObject.GetComponent<TankHealth>().IsAlive) {
				clearTarget ();
			}
		}

	}
	/// <summary>
	/// Hides the marker on the old target and resets lastAttackable so the next target gets
	/// recolored.
	/// </summary>
	void clearTarget() {
		if (targetObject != null)
			targetObject.GetComponent<TankAI> ().ShowAimed (false);
		
		targetObject = null;
		lastAttackable = null;
	}
	/// <summary>
	/// The aim marker appears only on the local player's screen. The local player sends
	/// CmdSetTarget so the server updates targetId, while a server-driven AI tank sets targetId
	/// directly.
	/// </summary>
	public void setTarget(GameObject target) {
		clearTarget ();
		if (isLocalPlayer)
		    target.GetComponent<TankAI> ().ShowAimed (true);
		targetObject = target;

		int playerId = targetObject.GetComponent<TankSetup>().m_PlayerNumber;

		if (isLocalPlayer) {
			CmdSetTarget (playerId);
		}
		if (AI_Move) {
			targetId = playerId;
		}
	}
		

	/// <summary>
	/// With a hook, the hook has to assign the SyncVar itself, and it also resolves targetObject
	/// from the player id on clients.
	/// </summary>
	[SyncVar(hook="OnTargetIdChanged")]
	int targetId;
	void OnTargetIdChanged(int value) {
		this.targetId = value;
		this.targetObject = GameManager.GetObjectByPlayerId (targetId);
	}
	[Command]
	public void CmdSetTarget(int playerId) {
		this.targetId = playerId;
	}

	public void ShowAimed(bool show) {
		if (m_targetCanvas) {
			m_targetCanvas.SetActive (show);
		}
	}

	private PathLine found_path;

	// TARGETS UPDATE BEGIN

	void UpdateTargets() {
        if (m_Setup == null || m_Setup.prefabSetup == null || m_Setup.desc == null) return;
        if (m_Setup.prefabSetup.dummyFire == null) return;

		// Search for target, save it to targetObject
		SearchForTarget ();

		if (AI_Move && targetObject != null) {
			// Is player out of range?
			float distanceTo = (transform.position - targetObject.transform.position).magnitude;

			// If distance is less than attack range and the target isn't obstructed then we can stop and attack
			if (targetVisible && distanceTo < m_Setup.desc.range - 1) {
				ClearPath();
			}
			else
			{
				SetPathTo (targetObject.transform.position, true);
				// Keep moving to them
			}
		}
	}

	private void CheckReload() {
		{
			// An empty clip refills whole once ReloadTime has passed since the shot that emptied
			// it.
			if (bullets == 0 && (Time.time - reloadedTime > ReloadTime)) {
				bullets = m_Setup.desc.clip_size;
			}
		}
	}

	void CheckAndFire() {
		{
			// No firing while this tank is itself invincible.
			if (!m_Health.isInvincibleTime() && targetObject != null) {
				float distanceTo = (targetObject.transform.position - transform.position).magnitude;

				// If Player is visible, not out of weapon range, turret locks on player and shootable
				if (targetVisible && distanceTo < m_Setup.desc.range && m_Movement.isAimed) {
					Fire ();
				}
			}
		}
	}

	void Fire() {
		// Example: clip of 3 with 0.5 s clip delay gives three shots 0.5 s apart, then the
		// emptying shot stamps reloadedTime and CheckReload waits the full ReloadTime.
		float reload = (m_Setup.desc.clip_size > 1 ? ClipReloadTime : ReloadTime);

		if (Time.time - m_Shooting.LastFireTime > reload && bullets > 0) {
			m_Shooting.Fire ();
			bullets--;
			if (bullets == 0)
				reloadedTime = Time.time;
		}
	}

    //   TARGET UPDATE END

    
    // PATHFIND BEGIN

	void OnDestroy() {
		ClearPath();
	}

    /// <summary>
    /// m_Movement is assigned only in Start, hence the null check.
    /// </summary>
    void ClearPath()
    {
        if (this.found_path != null)
        {
			found_path.DestroyLine();
			found_path = null;
        }
		if (m_Movement != null)
			m_Movement.ClearPath ();
    }

	/// <summary>
	/// The current path is replaced only when NavMesh finds one; otherwise the old path stays.
	/// Corners go to pathPoints and to a hidden PathLine that movement follows.
	/// </summary>
	public void SetPathTo(Vector3 destinationPosition, bool isAI)
    {
		NavMeshPath path = new NavMeshPath ();
		if (NavMesh.CalculatePath (transform.position, destinationPosition, NavMesh.AllAreas, path)) {
			ClearPath ();
			pathPoints.Clear ();
			PathLine line = new PathLine ();
			for (int n = 0; n < path.corners.Length; n++) {
				pathPoints.Add(path.corners [n]);
				line.Append (new Vector3(path.corners [n].x, path.corners[n].y, path.corners [n].z));
			}
			line.UpdateLine();
			line.HideLine();
			m_Movement.SetPath (line, isAI);
		}
    }

    // PATHFIND END
}
