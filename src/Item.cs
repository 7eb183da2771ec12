/*
 * Networked pickup that carries an item id, renders its prefab on clients, and expires or is
 * collected on the server. The server calls Setup, the SyncVar carries itemId to clients, and
 * OnStartClient builds the view and starts the lifetime timer. When a Player-tagged collider
 * touches it, the server applies the exp, hp or buf effect, sends an effect RPC and unspawns it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class Item : NetworkBehaviour
{
    [SyncVar]
    int itemId;

    ItemDescription desc;
    GameObject rendererObject;

    const float DEATH_ANIMATION_TIME = 4f;

    public void Setup(int itemId)
    {
        this.itemId = itemId;
        this.desc = Global.desc.getItem(itemId);

        // A server that is not also a client never runs OnStartClient, so the lifetime timer
        // starts here instead.
        if (!isClient)
        {
            ReserveDestroy();
        }
    }

    void SetupView(int itemId)
    {
        this.desc = Global.desc.getItem(itemId);

        var prefab = PrefabHolder.instance.GetPrefab(this.desc.prefab_name);
        // Replaces any earlier view so repeated calls do not stack models.
        if (rendererObject != null)
        {
            Destroy(rendererObject);
        }

        rendererObject = Instantiate(prefab);
        rendererObject.transform.localPosition = Vector3.zero;
        rendererObject.transform.localScale = new Vector3(desc.scale, desc.scale, desc.scale);

        // worldPositionStays false keeps the zero position and the scale local to the item.
        rendererObject.transform.SetParent(gameObject.transform, false);
    }

    public override void OnStartClient()
    {
        SetupView(this.itemId);
        ReserveDestroy();
    }

    void ReserveDestroy()
    {
        // Items with life_time 0 or less stay until collected.
        if (this.desc != null && this.desc.life_time > 0)
        {
            StartCoroutine(Destroy(gameObject, this.desc.life_time));
        }
    }

    public IEnumerator Destroy(GameObject go, float timer)
    {
        yield return new WaitForSeconds(timer);

        // Null checks cover the item being collected during either wait; with an Animator, removal
        // waits 4 s more for the death animation.
        if (go != null)
        {
            Animator anim = go.GetComponentInChildren<Animator>();
            if (anim)
            {
                anim.SetTrigger("death");
                yield return new WaitForSeconds(DEATH_ANIMATION_TIME);
            }
        }

        if (go != null)
        {
            DestroyItem(go);
        }
    }

    static void DestroyItem(GameObject go)
    {
        NetworkServer.UnSpawn(go);
        SpawnManager.instance.UnSpawnObject(go);
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Only Player-tagged colliders collect; an unknown type still plays the effect and is
        // removed.
        if (other.tag != "Player")
        {
            return;
        }

        if (desc.type == "exp")
        {
            other.GetComponent<TankExp>().GainExp((int)desc.amount);
        }
        else if (desc.type == "hp")
        {
            other.GetComponent<TankHealth>().Gain(desc.amount);
        }
        else if (desc.type == "buf")
        {
            other.GetComponent<TankBuf>().AddBuf(desc.id, desc.amount);
        }

        GameManager.s_Instance.RpcEffect(desc.effect, transform.position);
        DestroyItem(gameObject);
    }
}
