/*
 * Finds prefabs and sprites by asset name, ignoring case. Awake builds two dictionaries from the
 * inspector lists, and GetPrefab and GetSprite read them, returning null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;

//PREFAB SRC(GAMEOBJECT 이미지)
public class PrefabHolder : MonoBehaviour
{
    [System.Serializable]
    public struct PREFABS
    {
        public int           id;
        public GameObject    mesh;
        public Sprite        sprite;
    };

    
    public  List<GameObject>                prefabs;//GameObject 모델,이미지
    public  List<Sprite>                    sprites;

    public GameObject[]                     prefabsManual;

    //INIT Dictionary
    private Dictionary<string, GameObject>  dicPrefabs;
    private Dictionary<string, Sprite>      dicSprites;


    #region singleton
    static PrefabHolder _instance = null;
    public static PrefabHolder instance
    {
        get
        {
            // The scene is searched again on each access until a PrefabHolder is found; after that
            // the reference is cached.
            if (_instance == null) {
                _instance = (PrefabHolder)GameObject.FindObjectOfType(typeof(PrefabHolder));
            }
            return _instance;          
        }
    }
    #endregion

    //-------------------------- FUNC PART ------------------------//
    #region FUNC PART
    //----------------------
    //Get Sprite by Name

    //UI Asset Img Get
    public Sprite GetSprite(string name)
    {
        // Keys are lowercased both when stored and when looked up, so "Icon_Gold" and "icon_gold"
        // match.
        if (!dicSprites.ContainsKey(name.ToLower())) return null;
        return dicSprites[name.ToLower()];
    }
    
    //GameObject(Texture) Get
    public GameObject GetPrefab(string name)
    {
        if (!dicPrefabs.ContainsKey(name.ToLower()))   return null;
        return dicPrefabs[name.ToLower()];
    }
    #endregion

    void Awake()
    {
        // InitDictionary is public and may already have run; the null check keeps Awake from
        // building the dictionaries again.
        if (dicPrefabs == null)
            InitDictionary();
    }

    public void InitDictionary()
    {
        dicPrefabs = new Dictionary<string, GameObject>();
        foreach (GameObject go in prefabs) {
            if (!go) continue;
            // Add throws on a repeated lowercased name, including a name that appears in both
            // prefabs and prefabsManual.
            dicPrefabs.Add(go.name.ToLower(), go);
        }

        dicSprites = new Dictionary<string, Sprite>();
        foreach (Sprite sr in sprites) {
            if (!sr) continue;
            dicSprites.Add(sr.name.ToLower(), sr);
        }

        foreach (GameObject go in prefabsManual) {
            dicPrefabs.Add(go.name.ToLower(), go);
        }
    }

}
