/*
 * Receives the messages UnitCard broadcasts: CreateView finds the Rotater child and moves the view
 * under TankDesk, SetupView builds the model there, and SetScale resizes it.
 */
using UnityEngine;

public class UnitView3D : MonoBehaviour
{
    Transform targetRoot;
    public float modelScale = 40;

    public void CreateView(GameObject target)
    {
        targetRoot = transform.Find("Rotater").transform;
        // CreateView must run first, because the other methods use targetRoot.
        SetScale(1);
        transform.SetParent(GameObject.Find("TankDesk").transform, false);
    }

    public void SetupView(string prefabName)
    {
        TankSetup.SetupUnitView(prefabName, targetRoot);
    }

    public void SetupColor(Color color)
    {
        var renderers = targetRoot.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].material.color = color;
        }
    }

    public void SetScale(float scale)
    {
        // A card scale of 2.4 with modelScale 40 gives 96 on each axis.
        scale *= modelScale;
        targetRoot.transform.localScale = new Vector3(scale, scale, scale);
    }
}
