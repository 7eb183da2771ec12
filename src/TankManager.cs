/*
 * Ties one tank GameObject to its movement, shooting, health, setup and AI components and runs its
 * lifecycle. Setup must run after m_Instance is assigned, because it caches those components and
 * pushes the player number and name into them. DisableControl and EnableControl switch control off
 * and on. Reset snaps the tank back to its spawn pose with defaults. Respawn and Upgrade change
 * the unit through TankSetup and TankHealth.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;


[Serializable]
public class TankManager
{
    public Vector3 m_SpawnPosition;                 // The position that the tank will spawn at.
    public Quaternion m_SpawnRotation;              // The rotation that the tank will spawn with.
    [HideInInspector]
    public int m_PlayerNumber;                      // This specifies which player this the manager for.
    [HideInInspector]
    public GameObject m_Instance;                   // A reference to the instance of the tank when it is created.
    [HideInInspector]
    public GameObject m_TankRenderers;              // The game object that is a parent for all the tank renderers.
    [HideInInspector]
    public int m_Wins;                              // The number of rounds that the tank has won.
    [HideInInspector]
    public string m_PlayerName;                     // The name used to identify the tank's owner.
    
    public TankMovement m_Movement;
    public TankShooting m_Shooting;
    public TankHealth m_Health;
    public TankSetup m_Setup;
    public TankAI m_AI;

    /// <summary>
    /// Setup sets this to float.MaxValue, and DisableControl sets it to 0.
    /// </summary>
    [HideInInspector]
    public float disabled_time;

    public void Setup()
    {
        m_Movement = m_Instance.GetComponent<TankMovement>();
        m_Shooting = m_Instance.GetComponent<TankShooting>();
        m_Health = m_Instance.GetComponent<TankHealth>();
        m_Setup = m_Instance.GetComponent<TankSetup>();
        m_AI = m_Instance.GetComponent<TankAI>();

        m_Health.m_TankRenderers = m_Setup.tankPrefab;
        // The back-reference lets TankHealth code reach this manager, as AISpawner does through
        // m_Manager.
        m_Health.m_Manager = this;

        m_Movement.m_PlayerNumber = m_PlayerNumber;
        m_Shooting.m_PlayerNumber = m_PlayerNumber;

        m_Setup.m_PlayerName = m_PlayerName;
        m_Setup.m_PlayerNumber = m_PlayerNumber;

        disabled_time = float.MaxValue;
    }

    public void DisableControl()
    {
        // Each component is null-checked, so control can be switched on a tank whose components
        // are only partly present.
        if (m_Movement)
            m_Movement.Disable();
        if(m_Shooting)
            m_Shooting.enabled = false;
        if (m_AI)
            m_AI.SetTankActive(false);
        disabled_time = 0;
    }

    public void EnableControl()
    {
        if(m_Movement)
            m_Movement.Enable();
        if(m_Shooting)
            m_Shooting.enabled = true;
        if (m_Movement)
            m_Movement.ReEnableParticles();

        if (m_AI)
            m_AI.SetTankActive(true);
    }

    public string GetName()
    {
        return m_Setup.m_PlayerName;
    }

    public bool IsReady()
    {
        return m_Setup.m_IsReady;
    }

    public void Reset()
    {
        if(m_Movement)
            m_Movement.SetDefaults();
        if(m_Shooting)
            m_Shooting.SetDefaults();
        if(m_Health)
            m_Health.SetDefaults();

        if (m_Movement) {
            // Both the rigidbody and the transform are moved, so both are at the spawn pose right
            // away.
            m_Movement.m_Rigidbody.position = m_SpawnPosition;
            m_Movement.m_Rigidbody.rotation = m_SpawnRotation;
        }

        if (m_Instance) {
            m_Instance.transform.position = m_SpawnPosition;
            m_Instance.transform.rotation = m_SpawnRotation;
        }
    }

    public void Respawn(int unitId, int[] equips, int enchant, int research, Vector3 spawnPoint, Quaternion spawnRotation, bool showEffect, string playerName, float hp)
    {
        m_Setup.m_PlayerName = playerName;
        m_Setup.ResetUnit(unitId, equips, enchant, research);
        m_SpawnPosition = spawnPoint;
        m_SpawnRotation = spawnRotation;

        m_Health.SetSpawnTime();

        m_Health.RpcOnRespawn(unitId, equips, enchant, research, spawnPoint, spawnRotation, showEffect, playerName, hp);
        // Reset runs after the new spawn pose is stored, so it moves the tank to that pose.
        Reset();
        // Health is assigned last, so the passed hp stands whatever m_Health.SetDefaults assigned
        // inside Reset.
        m_Health.m_CurrentHealth = hp;
    }

    public void Upgrade(int unitId, int[] equips, int enchant, int research)
    {
        // Unlike Respawn, Upgrade leaves the tank's pose and name unchanged.
        m_Setup.ResetUnit(unitId, equips, enchant, research);
        m_Health.UpgradeTo(unitId, equips, enchant, research);
    }

}
