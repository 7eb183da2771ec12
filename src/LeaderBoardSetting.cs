/*
 * Exposes the most recently awakened instance through s_Instance so other code can read
 * LeaderBoardMine.
 */
using UnityEngine;

public class LeaderBoardSetting : MonoBehaviour {

    public static LeaderBoardSetting s_Instance;
    public Color LeaderBoardMine;

	// Use this for initialization
	void Awake()
    {
        s_Instance = this;
    }
}
