/*
 * Each frame copies the target's world position, and its rotation if withRotation is set, into
 * this object's local transform; disabling the object clears the target.
 */
using UnityEngine;

public class ObjectConstraint : MonoBehaviour
{
    public Transform target;
    public bool withRotation = false;

    void OnDestroy()
    {
        target = null;
    }
    void OnDisable()
    {
        target = null;
    }
    void Update()
    {
        if (target)
        {
            transform.localPosition = target.position;
            if (withRotation)
                transform.localRotation = target.rotation;
        }
    }
}
