/*
 * Keeps a list of instances of one prefab. Each instance is created inactive and survives scene
 * loads. GetFromPool reuses the first inactive instance or grows the list with a new one, then
 * places and activates it. Release only deactivates an object so that it can be reused. The
 * prefab's network asset id is cached for spawn handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class Pool
{
    public GameObject m_Prefab;
    public List<GameObject> m_Pool;
    private static NetworkHash128 nullHash = NetworkHash128.Parse("");
    public NetworkHash128 assetId;

    public void Init(GameObject prefab, int initialSize = 0)
    {
        // set prefab
        m_Prefab = prefab;

        // cache the assetid for spawnhandler delegates
        NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
        // Prefabs without a NetworkIdentity get the shared nullHash as their asset id.
        assetId = identity != null ? identity.assetId : nullHash;

        // create pool
        m_Pool = new List<GameObject>();
        for (int i = 0; i < initialSize; i++)
            New();
    }

    public GameObject New()
    {
        GameObject entry = Instantiate();
        // The suffix is the list count before the add, so names run Pool_X_0, Pool_X_1 and so on.
        entry.name = "Pool_" + m_Prefab.name + "_" + m_Pool.Count;
        m_Pool.Add(entry);
        return entry;
    }

    public GameObject Instantiate()
    {
        GameObject go = GameObject.Instantiate(m_Prefab, Vector3.zero, m_Prefab.transform.rotation);
        go.SetActive(false);
        GameObject.DontDestroyOnLoad(go);
        return go;
    }

    // call GetFromPool to get a player from the pool
    public GameObject GetFromPool(Vector3 position)
    {
        // Returns null if Init has not run.
        if (m_Pool == null)
            return null;

        // Destroyed objects compare equal to null in Unity, so they are dropped before the scan.
        m_Pool.RemoveAll(go => go == null);

        // find inactive in pool
        foreach (GameObject go in m_Pool)
        {
            if (!go.activeSelf)
            {
                go.transform.localPosition = position;
                go.SetActive(true);
                return go;
            }
        }

        // instantiate more
        GameObject entry = this.New();
        entry.transform.localPosition = position;
        entry.SetActive(true);
        return entry;
    }

    // and then call Release each time instead of NetworkServer.Destroy()
    public static void Release(GameObject obj)
    {
        // The object stays in the pool list, so a later GetFromPool can activate it again.
        obj.SetActive(false);
    }
}
