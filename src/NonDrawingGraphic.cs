/*
 * A UI Graphic that renders nothing: its mesh is emptied and the dirty-marking calls do nothing.
 */
using UnityEngine;
using UnityEngine.UI;


public class NonDrawingGraphic : Graphic
{
    public override void SetMaterialDirty() { return; }
    public override void SetVerticesDirty() { return; }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
