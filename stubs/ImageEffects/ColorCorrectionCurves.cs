// Stands in for Unity's Standard Assets image effect ColorCorrectionCurves: a component that keeps
// its saturation. Nothing is rendered or corrected.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : MonoBehaviour
    {
        public float saturation = 1f;
    }
}
