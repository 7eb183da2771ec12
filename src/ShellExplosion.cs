/*
 * A pooled shell: each time it is enabled it restores its trail, collider, physics and renderer
 * and starts a timer that returns it to SpawnManager after maxLifeTime seconds. On a trigger hit
 * with anything but its owner, the server applies direct or splash damage using the Description
 * that SetOwner copied from the owner's TankSetup, then the shell hides and stops colliding until
 * the timer unspawns it. Actual damage is computed by the owner's TankHealth coroutine, which
 * receives the owner's enchant and research levels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ShellExplosion : MonoBehaviour
{
    public ParticleSystem m_ExplosionParticles;
    public const float m_ExplosionForce = 1000f;
    public const float m_ExplosionRadius = 5f;
    public float maxLifeTime = 2;

    GameObject owner;
    Description desc;
    int m_TankMask;

    private void Start()
    {
        m_TankMask = LayerMask.GetMask("Players");

        Reset();
    }

    private void OnEnable()
    {
        Reset();
    }

    /// <summary>
    /// Undoes what OnTriggerEnter switches off, so a reused shell is visible and collides again;
    /// clearing the trail stops a streak from its previous position.
    /// </summary>
    void Reset()
    {
        Transform trail = transform.Find("trail");
        if (trail != null)
        {
            TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
            if (trailRenderer != null)
            {
                trailRenderer.Clear();
            }
        }

        GetComponent<Collider>().enabled = true;
        GetComponent<Rigidbody>().isKinematic = false;

        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = true;
        }

        // Each call starts its own lifetime timer.
        StartCoroutine(Destroy(this.gameObject, maxLifeTime));
    }

    public IEnumerator Destroy(GameObject go, float timer)
    {
        yield return new WaitForSeconds(timer);

        if (go != null)
        {
            DestroyBullet(go);
        }
    }

    static void DestroyBullet(GameObject go)
    {
        SpawnManager.instance.UnSpawnObject(go);
    }

    void OnTriggerEnter(Collider other)
    {
        // Ignores the tank that fired the shell, matched through the Rigidbody on the hit
        // collider.
        if (other.GetComponent<Rigidbody>() != null && owner == other.GetComponent<Rigidbody>().gameObject)
        {
            return;
        }

        if (NetworkServer.active)
        {
            // A splash of 0 means a single-target hit; any other value is used as the splash
            // radius.
            if (desc.splash == 0)
            {
                ApplyDamage(owner, other, transform.position, desc, true);
            }
            else
            {
                ApplySplashDamage(owner, transform.position, desc);
            }
        }

        // Knockback is applied here only when no client is active in this process.
        if (!NetworkClient.active)
        {
            PhysicForces();
        }

        // After the first hit the shell stops colliding and falling and is hidden, but stays
        // active until its timer unspawns it.
        GetComponent<Collider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;

        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().enabled = false;
        }
    }

    void ApplyDamage(GameObject owner, Collider collider, Vector3 position, Description desc, bool showHitEffect)
    {
        var targetRigidbody = collider.GetComponent<Rigidbody>();
        // Targets without a Rigidbody or TankHealth take no damage and only get the explosion
        // effect, when showHitEffect is set.
        if (!targetRigidbody)
        {
            if (showHitEffect)
            {
                GameManager.s_Instance.RpcEffect(m_ExplosionParticles.name, position);
            }
            return;
        }
        TankHealth targetHealth = targetRigidbody.GetComponent<TankHealth>();
        if(!targetHealth)
        {
            if (showHitEffect)
            {
                GameManager.s_Instance.RpcEffect(m_ExplosionParticles.name, position);
            }
            return;
        }
        // Only splash shells send the per-target hit effect here; direct hits pass splash 0 and
        // skip it.
        if (showHitEffect && desc.splash > 0)
        {
            targetHealth.RpcHitEffect(position, desc.damage_count, desc.clip_reload, m_ExplosionParticles.name);
        }

        //applydamage with physic 
        Vector3 dir = transform.rotation * Vector3.forward;

        // Without an owner nothing is damaged; the owner is expected to carry TankSetup and
        // TankHealth.
        if (owner != null)
        {
            int attackerEnchantLevel = owner.GetComponent<TankSetup>().enchantLevel;
            int attackerResearchLevel = owner.GetComponent<TankSetup>().researchLevel;

            TankHealth ownerHealth = owner.GetComponent<TankHealth>();
            ownerHealth.StartCoroutine(ownerHealth.ApplyDamageCoroutine(dir, position, targetHealth, desc, attackerEnchantLevel, attackerResearchLevel, m_ExplosionParticles));
        }
    }

    /// <summary>
    /// Must be called before the shell can hit anything, since OnTriggerEnter reads desc.
    /// </summary>
    public void SetOwner(GameObject tank)
    {
        owner = tank;
        desc = owner.GetComponent<TankSetup>().desc;
    }

    public void ApplySplashDamage(GameObject owner, Vector3 position, Description desc)
    {
        // splash is used directly as the sphere radius, e.g. splash 3 searches 3 units around the
        // impact on the Players layer.
        float radius = desc.splash;
        GameManager.s_Instance.RpcEffect(m_ExplosionParticles.name, position);

        // Per-target hit effects are shown only when the explosion prefab carries an
        // ObjectConstraint.
        bool showHitEffect = m_ExplosionParticles.GetComponent<ObjectConstraint>() != null;
        
        Collider[] colliders = Physics.OverlapSphere(position, radius, TankMask);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].gameObject == owner) continue;

            ApplyDamage(owner, colliders[i], position, desc, showHitEffect);
        }

    }

    public static int TankMask
    {
        get
        {
            return LayerMask.GetMask("Players");
        }
    }

    private void ExplodeShell()
    {
        m_ExplosionParticles.Play();

        AudioSource explosionAudio = m_ExplosionParticles.GetComponent<AudioSource>();
        if (explosionAudio != null)
            explosionAudio.Play();

        PhysicForces();
    }

    private void PhysicForces()
    {
        // add physic force
        Collider[] colliders = Physics.OverlapSphere(transform.position, m_ExplosionRadius, m_TankMask);
        for (int i = 0; i < colliders.Length; i++)
        {
            // tank physic(velocity)
            Rigidbody targetRigidbody = colliders[i].GetComponent<Rigidbody>();
            // Force is added only to bodies this process has authority over; each such body needs
            // a NetworkIdentity.
            if (!targetRigidbody || !targetRigidbody.GetComponent<NetworkIdentity>().hasAuthority)
            {
                continue;
            }
            //networkIdentity HasAuthority
            targetRigidbody.AddExplosionForce(m_ExplosionForce, transform.position, m_ExplosionRadius);
        }
    }
}
