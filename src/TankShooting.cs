/*
 * Fires this tank's pooled shell under server authority. Fire computes the launch speed and
 * direction locally; a host then runs ServerFire directly, while a client sends CmdFire to reach
 * it. ServerFire spawns the shell on the server and calls RpcFire, so every client spawns its own
 * copy and a muzzle effect. Reset must run before firing because it picks both pools from the
 * tank's description, and until then Fire does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class TankShooting : NetworkBehaviour
{
    public int m_PlayerNumber = 1;              // Used to identify the different players.
    
    private Pool m_BulletPool;
    private Pool m_MuzzleEffectPool;
    private TankSetup m_Setup;

    private float fireTime = 0;

    void Awake()
    {
        m_Setup = GetComponent<TankSetup>();
    }

    void Start()
    {
    }

    public void Reset()
    {        
        m_BulletPool = SpawnManager.instance.GetPool(m_Setup.desc.bullet_prefab);
        m_MuzzleEffectPool = SpawnManager.instance.GetPool(m_Setup.desc.muzzle_effect);
    }

    public void Fire()
    {        
        if(m_BulletPool == null)
        {
            return;
        }

        //fire time needs to be reset on both cases, host and client
        fireTime = Time.time;

        TankSetup setup = gameObject.GetComponent<TankSetup>();
        Transform fire = setup.prefabSetup.dummyFire;
        float LaunchForce = setup.desc.bullet_speed;

        // For gravity-affected shells the speed comes from the range formula v² = d·g / sin(2θ),
        // with g = 9.8 and θ the fire point's pitch; d = 20 and θ = 45° give v² = 196 and v = 14.
        if(m_BulletPool.m_Prefab.GetComponent<Rigidbody>().useGravity)
        {
            float dist = (GetComponent<TankAI>().GetTarget().transform.position - fire.position).magnitude;
            float angleOfFire = fire.rotation.eulerAngles.x;
            float velocitySquared = (dist * 9.8f) / (Mathf.Sin(2.0f * angleOfFire * Mathf.Deg2Rad));
            LaunchForce = Mathf.Sqrt(Mathf.Abs(velocitySquared));
        }
        float angleOfElevation = Mathf.Rad2Deg * GetComponent<TankAI>().GetAngleOfElevation();
        // The shot direction is the fire point's forward, raised by the AI's elevation angle about
        // its local right axis.
        Vector3 forward = fire.rotation * Quaternion.AngleAxis(-angleOfElevation, Vector3.right) * Vector3.forward;
        if (this.isServer)
        {
            // on the server, just call the function and do everything as usual
            ServerFire(LaunchForce, forward, fire.position, fire.rotation);
        }
        else
        {
            // on the client, call command and pass required data
            CmdFire(LaunchForce, forward, fire.position, fire.rotation);
        }
    }

    /// <summary>
    /// Runs on the server when a client calls it, using the speed, direction and pose that the
    /// client computed.
    /// </summary>
    [Command]
    void CmdFire(float  launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        ServerFire(launchForce, forward, position, rotation);
    }

    [Server]
    void ServerFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        // all calls here only on server
        CreateShell(launchForce, forward, position, rotation);

        // The RPC reaches every client, including the host's own client.
        RpcFire(launchForce, forward, position, rotation);
    } 

    [ClientRpc]
    void RpcFire(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        if(!NetworkServer.active) // server already create shell, so just call on client
        {
            CreateShell(launchForce, forward, position, rotation);
        }

        // create muzzle effect GameObject then parent to dummyFire
        if (NetworkClient.active && m_MuzzleEffectPool != null)
        {
            TankSetup setup = gameObject.GetComponent<TankSetup>();
            Transform fire = setup.prefabSetup.dummyFire;
            GameObject eff = m_MuzzleEffectPool.GetFromPool(fire.position);
            if(eff)
            {
                ObjectConstraint oc = eff.GetComponent<ObjectConstraint>();
                if(oc)
                {
                    oc.target = fire;
                }
            }
        }

        // Clients record the shot time here as well, so LastFireTime is set on every peer.
        fireTime = Time.time;
    }

    void CreateShell(float launchForce, Vector3 forward, Vector3 position, Quaternion rotation)
    {
        if (m_BulletPool == null)
        {
            return;
        }

        //Instantiate and launch the shell.
        GameObject shell = m_BulletPool.GetFromPool(position);
        shell.transform.rotation = rotation;

        Rigidbody shellRigidbody = shell.GetComponent<Rigidbody>();

        // The velocity is set directly, so the shell's mass plays no part in the launch.
        shellRigidbody.velocity = launchForce * forward;

        ShellExplosion se = shell.GetComponent<ShellExplosion>();
        se.SetOwner(gameObject);
    }

    public float LastFireTime { get { return fireTime; } }
    /// <summary>
    /// Zeroes the last fire time as if the tank had never fired.
    /// </summary>
    public void SetDefaults()
    {
        fireTime = 0;
    }
}
