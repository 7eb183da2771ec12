/*
 * Owns named object pools and connects them to UNET spawning. Start initializes one pool per
 * inspector entry, keyed by prefab name. For prefabs with a NetworkIdentity, it also indexes the
 * pool by assetId and registers SpawnObject and UnSpawnObject as the client spawn handlers, so
 * clients also draw replicated objects from the pools.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SpawnManager : MonoBehaviour
{
    #region Singleton
    static SpawnManager _instance = null;
    public static SpawnManager instance
    {
        get
        {
            if (_instance == null) {
                _instance = (SpawnManager)GameObject.FindObjectOfType(typeof(SpawnManager));
            }
            return _instance;
        }
    }
    #endregion
    [System.Serializable]
    public struct POOL_SET
    {
        public POOL_SET(GameObject prefab, int count) { this.prefab = prefab; this.count = count; }
        public GameObject prefab;
        public int count;
    }

    public List<POOL_SET> Pools = new List<POOL_SET>();

    //INIT Pool
    private Dictionary<string, Pool> pools = new Dictionary<string, Pool>();
    public Pool GetPool(string name)
    {
        // An empty name gets null; any other unknown name gets a new empty Pool, created on first
        // request and returned from then on.
        if (name.Length == 0) return null;
        if (!pools.ContainsKey(name))
            pools.Add(name, new Pool());
        
        return pools[name];
    }
    
    private Dictionary<NetworkHash128, Pool> dicPool = new Dictionary<NetworkHash128, Pool>();

    void Start()
    {
        foreach (POOL_SET set in Pools) {
            Pool p = GetPool(set.prefab.name);
            p.Init(set.prefab, set.count);
            var networkIdentity = set.prefab.GetComponent<NetworkIdentity>();
            if (networkIdentity != null)
            {
                // Only prefabs with a NetworkIdentity get a spawn handler; the others can be
                // reached by name only.
                dicPool[p.assetId] = p;
                ClientScene.RegisterSpawnHandler(p.assetId, SpawnObject, UnSpawnObject);
            }
        }
    }

    Pool GetPool(NetworkHash128 hash)
    {
        Pool pool;
        // TryGetValue leaves pool null for an unknown assetId, and SpawnObject reports that as an
        // error.
        dicPool.TryGetValue(hash, out pool);
        return pool;
    }


    public delegate GameObject SpawnDelegate(Vector3 position, NetworkHash128 assetId);
    public delegate void UnSpawnDelegate(GameObject spawned);

    public GameObject SpawnObject(Vector3 position, NetworkHash128 assetId)
    {
        Pool pool = GetPool(assetId);
        if (pool == null)
        {
            Debug.LogError("UnknownAssetId");
            return null;
        }
        return pool.GetFromPool(position);
    }

    public void UnSpawnObject(GameObject spawned)
    {
        // Objects are only deactivated, not destroyed.
        spawned.SetActive(false);
    }
}
