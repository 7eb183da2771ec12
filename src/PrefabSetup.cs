/*
 * Holds inspector references to a turret object and a fire transform.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PrefabSetup : MonoBehaviour
{
    public GameObject turretObject;
    public Transform dummyFire;
}
