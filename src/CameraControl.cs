using UnityEngine;

/// <summary>
/// Match camera: keeps itself over the local tank at a fixed offset.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public static CameraControl sInstance;

    /// <summary>
    /// View size; TouchManager scales its tap radius by size / 8.
    /// </summary>
    public float size = 16f;
    public Vector3 offset = new Vector3(0f, 30f, -15f);

    void Awake()
    {
        sInstance = this;
    }

    void LateUpdate()
    {
        GameObject me = GameManager.GetMyObject();
        if (me)
            transform.position = me.transform.position + offset;
    }
}
