/*
 * Keeps server-side groups of AI and NPC tanks topped up. Once the server starts, the Playing
 * coroutine wakes every 0.1 seconds and calls ManageTanks for each configured spawn set.
 * ManageTanks first takes dead AI-driven tanks out of that set's list, and RemoveTank despawns
 * them six seconds later. It then calls SpawnAI until the list is back to its target count.
 * SpawnAI takes a tank from the "CompleteTank" pool, spawns it on the network, configures it for
 * the chosen unit and appends its TankManager to the list. The firstSpawn flag, the range field
 * and the static lastSpawnTime are shared by every set and every pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class AISpawner : NetworkBehaviour
{

    /// <summary>
    /// One tier-based spawn set: count tanks are kept alive, each refill picks a random unit of
    /// this tier, and tanks holds the live TankManagers added at runtime.
    /// </summary>
    [System.Serializable]
    public struct AI_SPAWN_SET
    {
        public int tier;
        public int count;
        public int countMulti;
        [HideInInspector]
        public List<TankManager> tanks;
    }

    /// <summary>
    /// One fixed-unit spawn set: count tanks of unit id are kept alive, with the live ones held in
    /// tanks.
    /// </summary>
    [System.Serializable]
    public struct NPC_SPAWN_SET
    {
        public int id;
        public int count;
        [HideInInspector]
        public List<TankManager> tanks;
    }

    public GameObject prefabAI;
    public List<NPC_SPAWN_SET> NPCSpawnIds;
    public List<AI_SPAWN_SET> AISpawnIds;

    /// <summary>
    /// A single shared 0.1-second delay, reused by every wait in Playing.
    /// </summary>
    public static WaitForSeconds waiter = new WaitForSeconds(0.1f);
    /// <summary>
    /// True only during the first Playing pass; ManageTanks turns it into showEffect, so the
    /// initial spawns appear without the spawn effect.
    /// </summary>
    bool firstSpawn = true;
    readonly string[] dummyNames = new string[] {
         "hiatalleveret"
        , "humblevapour"
        , "strider_91"
        , "gravetonic"
        , "smallmove"
        , "SniperLyfe"
        , "Nightmare"
        , "NAPK1NS"
        , "MaNgOlOvE"
        , "IronMAN77"
        , "BloodyAssault"
        , "SniperPrincess"
        , "SaltyMeatBalls"
        , "GlitterGunner"
        , "biffcondemned"
        , "beakstaff"
        , "rolexinBoard"
        , "shrewdsinge"
        , "designerboy"
        , "seekNDstroy"
        , "PervertPeewee"
        , "Bulletz4Breakfast"
        , "DOORcause"
        , "filecrass"
        , "Granny4theWIN"
    };
    /// <summary>
    /// Scatter radius around the spawn centre; ManageTanks overwrites it in the solo case, and the
    /// new value stays for later spawns of every set.
    /// </summary>
    public float range = 100;
    [ServerCallback]
    void Start()
    {
        // The attribute already limits Start to the server; this check also returns early when the
        // network server is not running.
        if (!NetworkServer.active) return;
        lastSpawnTime = 0;
        StartCoroutine(Playing());
    }

    string RandomName()
    {
        // Makes up to 20 random picks and returns the first name that no tank in
        // GameManager.m_Tanks already uses.
        for (int i = 0; i < 20; i++)
        {
            string newName = dummyNames[Random.Range(0, dummyNames.Length)];
            // 이미 다른 AI가 사용하는 이름이라면 계속 시도
            var dupl = GameManager.m_Tanks.Where(t => t.m_Setup.m_PlayerName == newName);
            if (dupl.Count() == 0)
            {
                return newName;
            }
        }
        // If every pick collides, falls back to a guest name such as "guest4821", with a number
        // from 1000 to 9998.
        return UserData.RandomName;
    }

    //randomPosCenter 스폰위치 기준 주변 랜덤위치(range폭을 가짐)에 소환됨
    //showEffect는 처음소환에서 활성화. 두번째소환에서 비활성
    public void SpawnAI(ref List<TankManager> list, int unitId, bool showEffect, Vector3 randomPosCenter, float range)
    {
        Vector3 position = GameManager.RandomPoint(randomPosCenter, range);
        Quaternion quat = GameManager.RandomRotation();
        Pool pool = SpawnManager.instance.GetPool("CompleteTank");
        //spawn
        GameObject tankObject = pool.GetFromPool(position);
        tankObject.transform.rotation = quat;
        NetworkServer.Spawn(tankObject);

        TankSetup setup = tankObject.GetComponent<TankSetup>();
        setup.SetupTank(unitId);
        // NPC units are put on team 1; other AI keep whatever team SetupTank gave them.
        if (setup.desc.isNPC)
            setup.teamId = 1;

        //id 할당
        setup.m_PlayerNumber = T1NetworkManager.newPlayerId;

        //AI 이름 할당
        string playerName = setup.desc.isNPC ? string.Empty : RandomName();

        // Marks the tank as AI-driven; RemoveDestroyedTanks only removes dead tanks that have this
        // flag set.
        tankObject.GetComponent<TankAI>().AI_Move = true;
        tankObject.GetComponent<TankExp>().SetTierExp(setup.desc.tier);

        //tank 객체 생성
        int[] equips = System.Linq.Enumerable.Empty<int>().ToArray();
        // Respawns the tank with no equipment, enchant 0 and research 0, at the chosen pose and
        // with the unit's base HP; NPCs get an empty name.
        tankObject.GetComponent<TankHealth>().m_Manager.Respawn(unitId, equips, 0, 0, position, quat, showEffect, playerName, setup.desc.HP);


        //add AI
        list.Add(tankObject.GetComponent<TankHealth>().m_Manager);

    }

    /// <summary>
    /// Static, so the five-second solo throttle in ManageTanks is shared by every spawn set and
    /// every AISpawner instance.
    /// </summary>
    private static float lastSpawnTime = 0;

    #region Coroutines
    IEnumerator Playing()
    {
        yield return waiter;
        while (true)
        {
            yield return waiter;


            for (int i = 0; i < AISpawnIds.Count; ++i)
            {
                var ai = AISpawnIds[i];
                ManageTanks(ai.count, ai.tier, 0, ref ai.tanks);
            }

            for (int i = 0; i < NPCSpawnIds.Count; ++i)
            {
                var npc = NPCSpawnIds[i];
                ManageTanks(npc.count, 0, npc.id, ref npc.tanks);
            }

            firstSpawn = false;
        }
    }

    //Tank의 Health를 알 수 있는 AI Tank들만
    void RemoveDestroyedTanks(ref List<TankManager> tanks)
    {
        // The index only advances when nothing is removed, because RemoveAt shifts the next tank
        // into the current slot.
        int index = 0;
        while (index < tanks.Count)
        {
            TankManager tank = tanks[index];
            if (!tank.m_Health.IsAlive && tank.m_AI.AI_Move)
            {
                tanks.RemoveAt(index);
                // The tank leaves the list at once, so the refill can replace it on this pass,
                // while its object stays in the scene for RemoveTank's six-second delay.
                StartCoroutine(RemoveTank(tank));
            }
            else
            {
                ++index;
            }
        }
    }

    void ManageTanks(int targetCount, int tier, int unitId, ref List<TankManager> tanks)
    {
        RemoveDestroyedTanks(ref tanks);

        //첫 소환이 아닌 경우에만 활성의 조건을 충족시킴
        bool showEffect = !firstSpawn;
        // Spawns only the shortfall: with count 5 and 3 tanks left after removal, two spawns are
        // attempted, and a surplus gives zero.
        for (int i = 0, spawnCount = Mathf.Max(0, targetCount - tanks.Count); i < spawnCount; ++i)
        {
            Vector3 usingPosCenter = base.transform.position;
            int actualUnitId = unitId;

            if (tier > 0)
            {
                // Player의 Max Tier보다 상위 유닛을 생산하지 않도록 조정
                // 솔로 게임인 경우
                if (this.isServer && this.isClient)
                {
                    // Solo host case: a tier 4 set is skipped unless the local player's tier is at
                    // least 3, and only one tier spawn may happen every five seconds.
                    int myTier = GameManager.s_Instance.GetMyTier();
                    if ((myTier + 1) < tier)
                        continue;
                    if (lastSpawnTime + 5.0f > Time.time)
                        continue;
                    lastSpawnTime = Time.time;

                    usingPosCenter = GameManager.GetMyObject().transform.position;
                    // Solo spawns centre on the local player's tank, with a radius that grows by 8
                    // per tier: tier 3 gives 60 + 24 = 84.
                    range = 60 + (myTier * 8);
                }

                var desc = PopupSelect.GetUnitsByTier(tier);
                // Tier sets pick a random unit of that tier, while tier 0, which the NPC sets
                // pass, keeps the given unitId.
                actualUnitId = desc[Random.Range(0, desc.Length)].id; // 랜덤 아이디
            }

            SpawnAI(ref tanks, actualUnitId, showEffect, usingPosCenter, range);
        }

    }

    // 수행 기간 6초
    IEnumerator RemoveTank(TankManager tank)
    {
        // Delay before the destroyed tank is removed from GameManager, unspawned on clients and
        // deactivated by SpawnManager.
        yield return new WaitForSeconds(6f);
        GameManager.RemoveTank(tank.m_Instance);
        NetworkServer.UnSpawn(tank.m_Instance);
        SpawnManager.instance.UnSpawnObject(tank.m_Instance);
    }

    #endregion

    #region UNET VERSION
    void UNetVersion()
    {
    }
    #endregion

    #region (serialize)
    /// <summary>
    /// Returning false tells UNET that nothing was written, so this behaviour sends no state.
    /// </summary>
    override public bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return false;
    }
    #endregion


    #region Deserialize
    override public void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }
    #endregion
}
