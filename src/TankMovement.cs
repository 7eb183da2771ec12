/*
 * Drives a networked tank's hull, turret and engine sound on each physics step, and on the server
 * checks client-reported motion against the tank's top speed. FixedUpdate picks a branch by role.
 * A server tank with AI movement enabled follows a PathLine or a target point through UpdatePath
 * and MoveToTarget, which set the same movement and turn inputs a local player sets through the
 * public setters. Move and Turn then turn those inputs into wheel torque and rigidbody rotation.
 * Reset must run before any movement, because it derives the speed, turn and turret rates from the
 * TankSetup description, equipment and promotion level; buff events recompute the first two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using UnityEngine.Serialization;

public class TankMovement : NetworkBehaviour
{
    public int m_PlayerNumber = 1;
    public float m_Speed = 10f;
    public float m_PitchRange = 0.2f;
    public AudioSource m_MovementAudio;
    public AudioClip m_EngineIdling;
    public AudioClip m_EngineDriving;
    [FormerlySerializedAs("m_LeftDustTrail")] public ParticleSystem m_dustTrail;
    public Rigidbody m_Rigidbody;

    private float m_MovementInput;
    private float m_TurnInput;
    private float m_OriginalPitch;

    private Animator animator;

    private bool inSwamp = false;

    private TankSetup m_Setup;
    private TankAI m_AI;
    private TankHealth m_Health;

    private float m_MaxVelocity;
    private float m_TurnSpeed;
    private float m_TurretSpeed;

    /// <summary>
    /// Parallel windows holding the last ten reported positions and their Environment.TickCount
    /// values in milliseconds; Reset empties both.
    /// </summary>
    private List<Vector3> lastPositions = new List<Vector3>();
    private List<int> lastPositionTimes = new List<int>();
    /// <summary>
    /// cheatCount counts speed violations and restarts from zero when more than three seconds of
    /// game time pass after the previous one, as recorded in lastCheatTime.
    /// </summary>
    private int cheatCount = 0;
    private float lastCheatTime = 0;

    private void OnDisable()
    {
        // Clears the swamp flag so that a tank disabled while inside a swamp trigger does not keep
        // the halved speed cap when it is enabled again.
        inSwamp = false;
    }

    private void Awake ()
    {
        m_Rigidbody = GetComponent<Rigidbody> ();
        animator = GetComponent<Animator> ();
        m_Setup = GetComponent<TankSetup> ();
        m_AI = GetComponent<TankAI> ();
        m_Health = GetComponent<TankHealth> ();
    }

    /// <summary>
    /// Installed as the NetworkTransform client-move callback on the server. It estimates speed as
    /// the straight distance between the oldest and newest of ten stored positions, divided by the
    /// elapsed time. It returns true in every case, so the move is accepted; an excessive speed
    /// only scales the velocity passed by reference.
    /// </summary>
    public bool ValidateMove(ref Vector3 position, ref Vector3 velocity, ref Quaternion rotation)
    {
        lastPositions.Add(position);
        int currentTime = Environment.TickCount;
        lastPositionTimes.Add(currentTime);
        
        // Until ten samples exist there is no window to measure, so the move passes unchecked.
        if (lastPositions.Count < 10)
            return true;
            
        // Each call adds one sample, so trimming from the front keeps both lists at exactly ten
        // and aligned index by index.
        while (lastPositions.Count > 10)
            lastPositions.RemoveAt(0);
        
        while (lastPositionTimes.Count > 10)
            lastPositionTimes.RemoveAt(0);

        Vector3 diff = lastPositions.Last() - lastPositions.First();
        // Tick counts are in milliseconds, so 0.001 gives seconds; for example, 9 m covered over
        // 900 ms gives 10 m/s.
        float time = 0.001f * (lastPositionTimes.Last() - lastPositionTimes.First());
        float currentSpeed = diff.magnitude / time;

        // Tolerance is a fixed 2.16 m/s plus 10% of the cap. With m_MaxVelocity at 10, an estimate
        // above 13.16 m/s is flagged, and the velocity is rescaled to 12.16 m/s along its own
        // direction.
        if (currentSpeed - 2.16f > m_MaxVelocity * 1.1f)
        {
            velocity = velocity.normalized * (m_MaxVelocity + 2.16f);
            
            if (lastCheatTime + 3 < Time.time)
            {
                cheatCount = 0;
            }
            cheatCount++;
            lastCheatTime = Time.time;
            // After more than 133 flagged moves, each within three seconds of the last, a
            // disconnect is scheduled 0.1 s later; Invoke finds the method by its name string, so
            // DisconnectCheater must keep that name.
            if (cheatCount > 133)
            {
                Invoke("DisconnectCheater", 0.1f);
            }
            // Logs only every tenth violation to limit log volume.
            if (cheatCount % 10 == 0)
            {
                Debug.LogFormat("current speed = {0:0.0} hack, name = {1}, unit = {2}, count = {3}", currentSpeed, m_Setup.m_PlayerName, m_Setup.desc.name, cheatCount);
            }
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the speed cap in m/s from the km/h max_speed. The speed buff adds 2.7777777 m/s,
    /// which is 10 km/h, and promotion then scales the sum. For example, 36 km/h gives 10 m/s, and
    /// 12.78 m/s with the buff.
    /// </summary>
    private void UpdateMaxVelocity()
    {
        // m/s = 1/3.6 * km/h
        float maxVelocity = m_Setup.desc.max_speed * 1000.0f / 3600.0f;
        if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed))
        {
            maxVelocity += 2.7777777f;
        }
        maxVelocity *= 1.0f + m_Setup.promoteLevel * GameConst.PROMOTE_BONUS_SPEED;
        m_MaxVelocity = maxVelocity;
    }

    private void UpdateTurnSpeed()
    {
        // Turn() uses this value times deltaTime as an angle in degrees, so it is in degrees per
        // second; the suspension level and the speed buff add to the base.
        m_TurnSpeed = m_Setup.desc.rotation_speed;

        int suspensionLevel = m_Setup.GetEquipLevel(EQUIP_TYPE.SUSPENSION);
        m_TurnSpeed += suspensionLevel * GameConst.EQUIP_ROTATION_BONUS;

        if (GetComponent<TankBuf>().isBufExists(TankBuf.Buf.speed))
        {
            m_TurnSpeed += GameConst.BUF_BONUS_ROTATION_SPEED;
        }
    }

    void DisconnectCheater()
    {
        UnityEngine.Debug.LogError("Disconnecting cheater for movement violations netId=" + this.netId + " ip=" + GetComponent<NetworkIdentity>().connectionToClient.address + " playerName=" + m_Setup.m_PlayerName);
        GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
    }

    public override void OnStartServer()
    {
        // Only the server installs the callback, so ValidateMove runs solely on moves that clients
        // report to the server.
        GetComponent<NetworkTransform>().clientMoveCallback3D = ValidateMove;
    }

    private void Start()
    {
        // Captured once; both engine clips then get a random pitch within m_PitchRange of this
        // value.
        m_OriginalPitch = m_MovementAudio.pitch;
    }

    public void SetMovementInput(float relativeSpeed)
    {
        m_MovementInput = relativeSpeed;
    }

    public float GetMovementInput()
    {
        return m_MovementInput;
    }

    public void SetTurnInput(float value)
    {
        m_TurnInput = value;
    }

    public float GetTurnInput()
    {
        return m_TurnInput;
    }

    /// <summary>
    /// Gives the signed yaw in degrees from currentRotation to dir. eulerAngles.y lies in [0,360),
    /// so values above 180 are folded down; for example, 270 becomes -90.
    /// </summary>
    private float GetRelativeAngleTo(Vector3 dir, Quaternion currentRotation)
    {
        Quaternion rotation = Quaternion.LookRotation(dir) * Quaternion.Inverse(currentRotation);
        var angle = rotation.eulerAngles.y;
        if (angle > 180)
            angle -= 360;
        return angle;
    }

    /// <summary>
    /// Expects a rotation already relative to the current heading. The turn input is full strength
    /// beyond ±5° and proportional inside it, and the angle is stored in m_TurnBound so Turn cannot
    /// overshoot. When reversable and the target lies behind, the angle is shifted by 180 and -1 is
    /// returned, so the rear turns toward it; for example, 150 becomes -30.
    /// </summary>
    public float RotateTo(Quaternion rotation, bool reversable)
    {
        float reverse = 1.0f;
        float angle = rotation.eulerAngles.y;
        if (angle > 180)
            angle -= 360;

        if (reversable)
        {
            if (angle < -90.0f || angle > 90.0f)
            {
                if (angle < -90) angle += 180;
                else angle -= 180;
                reverse = -1.0f;
            }
        }

        if (angle > 5.0f)
        {
            m_TurnInput = 1.0f;
        } else if (angle < -5.0f)
        {
            m_TurnInput = -1.0f;
        } else
        {
            m_TurnInput = angle / 5.0f;
        }

        m_TurnBound = angle;
        return reverse;
    }

    public bool isAimed
    {
        get {
            // With no target, targetAngle is 360, so this reports false until a target is within
            // 2°.
            return Mathf.Abs(targetAngle) < 2.0f;
        }
    }

    /// <summary>
    /// Turns the turret toward the AI target, or back to the hull's forward direction when there is
    /// none. Each step is limited by m_TurretSpeed and by the remaining angle, and traverse may be
    /// clamped per tank type.
    /// </summary>
    private void UpdateTurretRotation()
    {
        if (m_Setup == null || m_Setup.prefabSetup == null) return;
        var turret = m_Setup.prefabSetup.turretObject;
        if (turret == null)
            return;

        float angle;
        GameObject target = m_AI.GetTarget();
        if (target != null)
        {
            Vector3 lookPos = target.transform.position - turret.transform.position;
            angle = GetRelativeAngleTo(lookPos, turret.transform.rotation);
            targetAngle = angle;
        } else
        {
            Vector3 lookPos = transform.rotation * new Vector3(0, 0, 1);
            angle = GetRelativeAngleTo(lookPos, turret.transform.rotation);
            targetAngle = 360;
        }
        // Corrections of 0.1° or less are skipped so a turret already on target is left still.
        if (Math.Abs(angle) <= 0.1f)
            return;
        
        float input = 0;
        if (angle > 5.0f)
        {
            input = 1.0f;
        }
        else if (angle < -5.0f)
        {
            input = -1.0f;
        }
        else
        {
            input = angle / 5.0f;
        }
        // For example, an angle of 2° gives input 0.4; at a turret speed of 30 and deltaTime 0.02,
        // the step is 0.24°.
        float change = input * m_TurretSpeed * Time.deltaTime;

        // The step is capped at the remaining angle, so the turret stops on the target instead of
        // swinging past it and oscillating.
        if (angle < 0)
        {
            change = Mathf.Max(angle, change);
        }
        else
        {
            change = Mathf.Min(angle, change);
        }
        turret.transform.Rotate(0, change, 0);

        // A nonzero turret_angle limits traverse to ±turret_angle from the hull. Local yaw is
        // folded into -180..180 first, because Unity reports it in 0..360.
        if (m_Setup.desc.turret_angle != 0)
        {
            var localEulerAngles = turret.transform.localEulerAngles;
            if (localEulerAngles.y > 180) localEulerAngles.y -= 360;
            localEulerAngles.y = Mathf.Clamp(localEulerAngles.y, -m_Setup.desc.turret_angle, m_Setup.desc.turret_angle);
            turret.transform.localEulerAngles = localEulerAngles;
        }
    }

    private void EngineAudio ()
    {
        // If there is no input (the tank is stationary)...
        if (Mathf.Abs(m_MovementInput) < 0.1f && Mathf.Abs(m_TurnInput) < 0.1f)
        {
            // ... and if the audio source is currently playing the driving clip...
            if (m_MovementAudio.clip == m_EngineDriving)
            {
                // ... change the clip to idling and play it.
                m_MovementAudio.clip = m_EngineIdling;
                m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                m_MovementAudio.Play();
            }
        }
        else
        {
            // Otherwise if the tank is moving and if the idling clip is currently playing...
            if (m_MovementAudio.clip == m_EngineIdling)
            {
                // ... change the clip to driving and play.
                m_MovementAudio.clip = m_EngineDriving;
                m_MovementAudio.pitch = UnityEngine.Random.Range(m_OriginalPitch - m_PitchRange, m_OriginalPitch + m_PitchRange);
                m_MovementAudio.Play();
            }
        }
    }

    private void FixedUpdate ()
    {
        // Dead tanks neither move nor aim.
        if (!m_Health.IsAlive) return;

        if (isServer && m_AI.AI_Move)
        {
            // Path following needs at least two line points; otherwise MoveToTarget chases
            // whatever point SetTargetTo set last.
            if (path != null && path.linePoints.Count > 1)
            {
                UpdatePath();
            }

            MoveToTarget();
            UpdateMovement();

            UpdateTurretRotation();
        }
        else
        {
            if (isLocalPlayer)
            {
                // A local player's tank is driven by inputs set from outside; other clients only
                // update the turret locally.
                UpdateMovement();

                UpdateTurretRotation();

                EngineAudio();
            } else
            {
                UpdateTurretRotation();
            }
        }
    }

    public void UpdateMovement()
    {
        Move ();

        Turn ();
    }

    public WheelCollider Wheel;
    public float torque = 1000;
    public float breakTorque = 100.0f;

    /// <summary>
    /// Units with a max_speed of zero get no wheel torque. Without input and above 2 m/s the motor
    /// is cut and the brake applied; below 2 m/s the previous torque settings stay as they were.
    /// </summary>
    private void Move ()
    {
        if (m_Setup.desc.max_speed != 0)
        {
            if (m_MovementInput != 0)
            {
                Wheel.brakeTorque = 0.0f;
                Wheel.motorTorque = torque * m_MovementInput;
            }
            else
            {
                if (m_Rigidbody.velocity.magnitude > 2.0f)
                {
                    Wheel.motorTorque = 0;
                    Wheel.brakeTorque = breakTorque;
                }
            }
        }

        // Velocity is clamped to the cap, which is halved while the tank is inside a swamp
        // trigger.
        float amplitude = m_MaxVelocity;
        if (inSwamp)
        {
            amplitude *= 0.5f;
        }

        float ampSqr = amplitude * amplitude;
        if (m_Rigidbody.velocity.sqrMagnitude > ampSqr)
        {
            m_Rigidbody.velocity = m_Rigidbody.velocity.normalized * amplitude;
        }

        if (animator != null)
        {
            animator.SetFloat("speed", m_Rigidbody.velocity.magnitude);
            animator.SetFloat("rotation", m_TurnInput);
        }
    }

    /// <summary>
    /// Remaining yaw in degrees allowed by the last RotateTo call; Turn never rotates further than
    /// this in one step.
    /// </summary>
    private float m_TurnBound;
    /// <summary>
    /// Last turret angle to the target, or 360 when there is no target; isAimed reads it.
    /// </summary>
    private float targetAngle;

    /// <summary>
    /// The step angle is input times turn speed times deltaTime; for example, 1 × 45 × 0.02 = 0.9°,
    /// capped by m_TurnBound. MoveRotation lets the tank turn even though Enable freezes rigidbody
    /// rotation.
    /// </summary>
    private void Turn ()
    {
        if (m_TurnSpeed == 0)
            return;

        float change = m_TurnInput * m_TurnSpeed * Time.deltaTime;

        if (m_TurnBound < 0)
        {
            change = Mathf.Max(m_TurnBound, change);
        } else
        {
            change = Mathf.Min(m_TurnBound, change);
        }
        if (change != 0)
        {
            Quaternion rot = Quaternion.Euler(0, change, 0);
            m_Rigidbody.MoveRotation(m_Rigidbody.rotation * rot);
        }
    }
        
    /// <summary>
    /// Stops all motion and input and clears the dust trail; ReEnableParticles restarts the trail.
    /// </summary>
    public void SetDefaults()
    {
        m_Rigidbody.velocity = Vector3.zero;
        m_Rigidbody.angularVelocity = Vector3.zero;
        m_MovementInput = 0;
        m_TurnInput = 0;
        m_dustTrail.Clear();
        m_dustTrail.Stop();
    }

    public void ReEnableParticles()
    {
        m_dustTrail.Play();
    }

    public void Disable()
    {
        // FreezeAll pins the tank completely; Enable unfreezes position but keeps rotation frozen
        // so that only MoveRotation turns the hull.
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
        m_AI.ShowAimed(false);
    }

    public void Enable()
    {
        m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    }

    /// <summary>
    /// Stationary units become kinematic sleeping bodies with a send interval of zero, while moving
    /// units sync 14 times a second. The rates are then derived, and the validation window is
    /// emptied so positions from before a reset do not look like a jump in speed.
    /// </summary>
    public void Reset()
    {
        if (m_Setup.desc.max_speed == 0)
        {
            m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            m_Rigidbody.isKinematic = true;
            m_Rigidbody.Sleep();
            GetComponent<NetworkTransform>().sendInterval = 0.0f;
        } else {
            Enable();
            m_Rigidbody.isKinematic = false;
            GetComponent<NetworkTransform>().sendInterval = 1.0f / 14.0f;
        }

        UpdateMaxVelocity();
        UpdateTurnSpeed();

        m_TurretSpeed = m_Setup.desc.turret_speed;
        int turretLevel = m_Setup.GetEquipLevel(EQUIP_TYPE.TURRET);
        m_TurretSpeed += turretLevel * GameConst.EQUIP_TURRET_ROTATION_BONUS;

        lastPositions.Clear();
        lastPositionTimes.Clear();
    }

    /// <summary>
    /// Both speed values include the speed buff bonus, so each buff change recomputes them; the
    /// turret speed is set only in Reset.
    /// </summary>
    void OnBufAdd(int bufId)
    {
        UpdateMaxVelocity();
        UpdateTurnSpeed();
    }

    void OnBufRemove(int bufId)
    {
        UpdateMaxVelocity();
        UpdateTurnSpeed();
    }

    private Vector3 targetPosition;
    bool AIPath = false;

    private PathLine path = null;
    private float currentPathDistance = 0;

    /// <summary>
    /// Steers toward targetPosition unless it is within 1 m. Throttle equals the squared distance
    /// clamped to 1, so it is full beyond 1 m and eases off inside it; at 0.5 m it is 0.25.
    /// </summary>
    private void MoveToTarget()
    {
        if (isMoving)
        {
            Vector3 dir = targetPosition - transform.position;

            if (dir.sqrMagnitude > 1.0f)
            {
                Quaternion rotation = Quaternion.LookRotation(dir) * Quaternion.Inverse(m_Rigidbody.rotation);

                RotateTo(rotation, false);
            }

            float input = 0;
            if (dir.sqrMagnitude > 0)
            {
                input = dir.sqrMagnitude / 1.0f;
                input = Mathf.Max(Mathf.Min(input, 1.0f), 0.0f);
            }
            SetMovementInput(input);
        } else
        {
            SetMovementInput(0);
            SetTurnInput(0.0f);
        }
    }

    public bool isAIPath
    {
        get {
            return AIPath;
        }
    }

    public bool hasPath
    {
        get {
            return path != null;
        }
    }

    public void ClearPath()
    {
        if (path != null) {
            path.DestroyLine();
            path = null;
        }
        isMoving = false;
    }

    /// <summary>
    /// Progress resets and any previous line is destroyed before the new path is adopted.
    /// </summary>
    public void SetPath(PathLine newPath, bool isAI)
    {
        currentPathDistance = 0;

        ClearPath();
        path = newPath;
        AIPath = isAI;
    }

    /// <summary>
    /// Aims at the point 3 units ahead of the tracked progress, flattened to y = 0. Progress
    /// advances only once the tank is within 3 units of that point, by 3 minus the distance; for
    /// example, at 1 unit it advances by 2.
    /// </summary>
    private void UpdatePath()
    {
        float flexibility = 3.0f;
        var body = GetComponent<Rigidbody>();
        Vector3 target = path.GetPoint(currentPathDistance + flexibility);
        target.y = 0;
        Vector3 direction = target - body.position;

        float distance = direction.magnitude;
        // Arrival is when less than ARRIVED_DISTANCE of line length remains beyond the progress;
        // the line is then destroyed and movement stops.
        if (path.line.GetLength() - currentPathDistance < ARRIVED_DISTANCE)
        {
            path.DestroyLine();
            path = null;
            isMoving = false;
        } else
        {
            SetTargetTo(target);

            // Де-факто, если дистанция < flexibility и наша цель = последняя точка пути, то расстояния до пути не осталось
            if (distance < flexibility)
            {
                currentPathDistance += flexibility - distance;
            }
        }
    }

    public void SetTargetTo(Vector3 position)
    {
        targetPosition = position;
        isMoving = true;
    }

    private const float ARRIVED_DISTANCE = 0.3f;

    private bool isMoving = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Swamp"))
        {
            inSwamp = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Swamp"))
        {
            inSwamp = false;
        }
    }

    float collisionTime = 0;

    float GetVolumeOf(Vector3 v)
    {
        return v.x * v.y * v.z;
    }

    /// <summary>
    /// Runs only on the server, at most once per second per tank. The impulse magnitude times the
    /// summed weights is scaled by 0.001 and capped at 500, then split so that each side takes the
    /// other's share of mass. With weights 20 and 30 and a power of 100, this tank takes 60 and the
    /// other 40.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player") && isServer)
        {
            if (collisionTime + 1.0f < Time.time)
            {
                collisionTime = Time.time;

                float selfMass = m_Setup.desc.weight;
                float enemyMass = collision.gameObject.GetComponent<TankSetup>().desc.weight;
                float sumMass = selfMass + enemyMass;

                float power = collision.impulse.magnitude * sumMass;

                float currentPower = Mathf.Min(500.0f, 0.001f * power);

                float selfDamage = currentPower * enemyMass / (selfMass + enemyMass);
                m_Health.Damage(collision.gameObject, selfDamage);

                
                float enemyDamage = currentPower * selfMass / (selfMass + enemyMass);
                collision.gameObject.GetComponent<TankHealth>().Damage(this.gameObject, enemyDamage);
            }
        }
    }

    #region UNetCode
    void UNetVersion() { }

    /// <summary>
    /// Writes nothing and reports no change, so this behaviour adds no data of its own to network
    /// updates.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool isDirty = false;
        return isDirty;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
    #endregion
}
