using UnityEngine;

/// <summary>
/// Virtual stick on the left half of the screen: follows the touch that began there. VJRnormals
/// is its offset from where it began over radius, at most length 1; zero once released.
/// </summary>
public class VirtualJoystickRegion : MonoBehaviour
{
    public static Vector2 VJRnormals;

    static int fingerId = -1;
    static Vector2 origin;

    public float radius = 100f;

    /// <summary>
    /// The finger driving the stick, or -1.
    /// </summary>
    public static int GetFingerId()
    {
        return fingerId;
    }

    void Update()
    {
        foreach (Touch t in Input.touches)
        {
            if (fingerId == -1 && t.phase == TouchPhase.Began && t.position.x < Screen.width / 2)
            {
                fingerId = t.fingerId;
                origin = t.position;
            }
            if (t.fingerId != fingerId)
                continue;
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                break;

            Vector2 offset = t.position - origin;
            float scale = Mathf.Max(offset.magnitude, radius);
            VJRnormals = new Vector2(offset.x / scale, offset.y / scale);
            return;
        }

        VJRnormals = Vector2.zero;
        fingerId = -1;
    }
}
