/*
 * Hands its object back to the spawn manager a set number of seconds after each enable, so pooled
 * effects return on their own.
 */
using UnityEngine;
using System.Collections;

public class TimedPoolReturn : MonoBehaviour
{
    public float time = 2.0f;

    void Start()
    {
        Reset();
    }

    private void OnEnable()
    {        
        Reset();
    }

    private void Reset()
    {
        StartCoroutine(Destroy(gameObject, time));
    }

    public IEnumerator Destroy(GameObject go, float timer)
    {
        yield return new WaitForSeconds(timer);

        // Skips the return if the object was destroyed during the wait.
        if (go != null)
        {
            SpawnManager.instance.UnSpawnObject(go);
        }
    }
}
