// Stands in for Vectrosity's VectorLine: the geometry the game asks for is real (length of the
// polyline, point at a distance along it, a Bezier curve's points); nothing is drawn: Draw, Draw3D,
// SetColor and SetEndCap do nothing, width and joins are ignored.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum EndCap
    {
        Back = 1
    }

    public enum Joins
    {
        Fill = 0,
        None = 2
    }

    public enum LineType
    {
        Continuous = 0
    }

    public class VectorLine
    {
        readonly string name;
        readonly List<Vector3> points3;
        readonly List<Vector2> points2;
        public bool active = true;
        public string endCap;
        RectTransform rt;

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points3 = points;
        }

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points2 = points;
        }

        /// <summary>The line's object, made on first use (a 3D line never needs one).</summary>
        public RectTransform rectTransform
        {
            get
            {
                if (rt == null)
                {
                    rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
                }
                return rt;
            }
        }

        public static void SetEndCap(string name, EndCap capType, params Texture2D[] textures)
        {
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null && line.rt != null)
            {
                Object.Destroy(line.rt.gameObject);
            }
            line = null;
        }

        public void Draw()
        {
        }

        public void Draw3D()
        {
        }

        public void SetColor(Color32 color)
        {
        }

        public float GetLength()
        {
            float length = 0f;
            for (int i = 1; i < points3.Count; i++)
                length += (points3[i] - points3[i - 1]).magnitude;
            return length;
        }

        /// <summary>The point that far along the 3D points, clamped to the first and last point.</summary>
        public Vector3 GetPoint3D(float distance)
        {
            if (points3.Count == 0)
            {
                return Vector3.zero;
            }
            for (int i = 1; i < points3.Count; i++)
            {
                float segment = (points3[i] - points3[i - 1]).magnitude;
                if (distance <= segment && segment > 0f)
                {
                    return Vector3.Lerp(points3[i - 1], points3[i], distance / segment);
                }
                distance -= segment;
            }
            return points3[points3.Count - 1];
        }

        /// <summary>
        /// Fills the 2D points with a cubic Bezier given as Vectrosity orders it: anchor1, control1,
        /// anchor2, control2. As many points as the list holds, or as its capacity when it holds
        /// fewer than two (a list made as new List&lt;Vector2&gt;(100)).
        /// </summary>
        public void MakeCurve(Vector2[] curvePoints)
        {
            int n = Mathf.Max(2, points2.Count >= 2 ? points2.Count : points2.Capacity);
            Vector2 a1 = curvePoints[0], c1 = curvePoints[1], a2 = curvePoints[2], c2 = curvePoints[3];
            points2.Clear();
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)(n - 1), u = 1f - t;
                points2.Add(a1 * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + a2 * (t * t * t));
            }
        }
    }
}
