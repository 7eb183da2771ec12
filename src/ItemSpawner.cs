using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 아이템 스포너의 역할은 스폰의 기능과 그에 대한 기준만을 설정합니다.
/// 스폰 위치는 GameObject차원에서 조정해야 합니다.
/// </summary>
public class ItemSpawner : NetworkBehaviour
{
    private GameObject itemInstance; //현재 위치에 생성되어 있는 아이템
    public int itemId;
    private const float CHECK_INTERVAL = 1.0f;
    public int interval = 120; //2분

    private float coolTime = float.MaxValue;

    [ServerCallback]
    private void Start()
    {
        if (!NetworkServer.active) return;

        InvokeRepeating("RespawnItem", CHECK_INTERVAL, CHECK_INTERVAL);
    }

    private void RespawnItem()
    {
        // Cooldown starts at float.MaxValue, so the first tick after Start spawns immediately;
        // afterwards a respawn needs interval+1 ticks (about 121 seconds at the default 120) of
        // the item being absent.
        if (coolTime > interval)
        {
            SpawnItem();
            coolTime = 0f;
        }

        //아이템이 없을 때에만 쿨타임이 쌓이는 구조
        if (itemInstance == null || !itemInstance.activeSelf)
            coolTime += 1f;
    }

    private void SpawnItem()
    {
        // One instance per spawner is reused: it is pulled from the pool once and afterwards
        // repositioned, reactivated and set up again, which restarts its life time.
        Pool pool = SpawnManager.instance.GetPool("Item");
        if (itemInstance == null)
        {
            itemInstance = pool.Instantiate();
            itemInstance.name = gameObject.name + "_instance";
        }

        //실제 스폰은 랜덤 범위에서 스폰됨
        itemInstance.transform.position = GameManager.RandomPoint(transform.position, 40f);

        itemInstance.SetActive(true);
        itemInstance.GetComponent<Item>().Setup(itemId);
        NetworkServer.Spawn(itemInstance, pool.assetId);
    }
}
