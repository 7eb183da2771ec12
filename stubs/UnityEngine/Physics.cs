// Stand-in for Unity's physics: Collider, BoxCollider, WheelCollider, Rigidbody, Collision, RaycastHit
// and Physics. Colliders are spheres (radius = half the largest side of the box size x lossy scale);
// queries and triggers use those spheres. A WheelCollider's motor torque speeds its body along the body's
// forward axis and its brake torque slows it, each at torque/10 m/s². Does NOT: solve other forces,
// gravity, collisions, friction, drag, wheel slip or suspension (AddExplosionForce does nothing;
// OnCollisionEnter is never sent), use a layer collision matrix, or send OnTriggerExit when a collider
// is disabled or destroyed (as Unity).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class WheelCollider : Collider
    {
        public float motorTorque;
        public float brakeTorque;
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MoveRotation(Quaternion rot) { rotation = rot; }
        public void Sleep() { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }

    public class Collision
    {
        public GameObject gameObject { get; set; }
        public Vector3 impulse { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Host.OnReset += () => triggerPairs.Clear();
        }

        static bool Live(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        // The sphere a collider stands for; false for colliders without a shape (WheelCollider).
        static bool Sphere(Collider c, out Vector3 center, out float radius)
        {
            BoxCollider box = c as BoxCollider;
            center = Vector3.zero;
            radius = 0;
            if (box == null)
            {
                return false;
            }
            Vector3 s = c.transform.lossyScale;
            Vector3 size = new Vector3(Math.Abs(box.size.x * s.x), Math.Abs(box.size.y * s.y), Math.Abs(box.size.z * s.z));
            center = c.transform.TransformPoint(box.center);
            radius = Math.Max(size.x, Math.Max(size.y, size.z)) / 2;
            return true;
        }

        static List<Collider> Colliders(int layerMask)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (Live(c) && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in Colliders(layerMask))
            {
                Vector3 p;
                float r;
                if (Sphere(c, out p, out r) && (p - position).magnitude <= r + radius)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        // The nearest sphere the segment enters; spheres that contain the start are not hit (as Unity).
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 d = end - start;
            float len = d.magnitude;
            if (len < 1E-06f)
            {
                return false;
            }
            d = d / len;
            float best = float.MaxValue;
            foreach (Collider c in Colliders(layerMask))
            {
                Vector3 p;
                float r;
                if (!Sphere(c, out p, out r))
                {
                    continue;
                }
                Vector3 m = start - p;
                float c2 = m.sqrMagnitude - r * r;
                float b = Vector3.Dot(m, d);
                float disc = b * b - c2;
                if (c2 <= 0 || b > 0 || disc < 0)
                {
                    continue;
                }
                float t = -b - (float)Math.Sqrt(disc);
                if (t <= len && t < best)
                {
                    best = t;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }

        // Called by the core once a frame before Update: moves bodies, then sends trigger messages.
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!rb.isKinematic)
                {
                    int f = (int)rb.constraints;
                    Vector3 v = rb.velocity;
                    rb.transform.position += new Vector3((f & 2) != 0 ? 0 : v.x, (f & 4) != 0 ? 0 : v.y, (f & 8) != 0 ? 0 : v.z) * dt;
                }
            }
            // After the move, so the speed a driver capped in FixedUpdate is the speed it moved at.
            List<Collider> colliders = Colliders(-1);
            foreach (WheelCollider w in colliders.OfType<WheelCollider>())
            {
                Rigidbody rb = w.attachedRigidbody;
                if (rb != null && !rb.isKinematic)
                {
                    Vector3 v = rb.velocity + rb.rotation * Vector3.forward * (w.motorTorque / 10 * dt);
                    rb.velocity = v.normalized * Math.Max(0, v.magnitude - w.brakeTorque / 10 * dt);
                }
            }

            List<(Collider c, Rigidbody body, Vector3 p, float r)> all = new List<(Collider, Rigidbody, Vector3, float)>();
            foreach (Collider c in colliders)
            {
                Vector3 p;
                float r;
                if (Sphere(c, out p, out r))
                {
                    all.Add((c, c.attachedRigidbody, p, r));
                }
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    var a = all[i];
                    var b = all[j];
                    if ((a.c.isTrigger || b.c.isTrigger) && (a.body != null || b.body != null) && a.body != b.body && (a.p - b.p).magnitude <= a.r + b.r)
                    {
                        now.Add(triggerPairs.Contains((b.c, a.c)) ? (b.c, a.c) : (a.c, b.c));
                    }
                }
            }

            List<(Collider, Collider)> gone = new List<(Collider, Collider)>();
            foreach (var pair in triggerPairs)
            {
                if (!now.Contains(pair))
                {
                    gone.Add(pair);
                }
            }
            foreach (var pair in gone)
            {
                triggerPairs.Remove(pair);
                Send(pair.Item1, pair.Item2, "OnTriggerExit");
            }
            foreach (var pair in now)
            {
                if (triggerPairs.Add(pair))
                {
                    Send(pair.Item1, pair.Item2, "OnTriggerEnter");
                }
            }
        }

        // To both sides (each collider's object, and its body's object if that is another one), while both are live.
        static void Send(Collider a, Collider b, string message)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                if (!Live(self) || !Live(other))
                {
                    return;
                }
                self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                Rigidbody body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject && Live(self) && Live(other))
                {
                    body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
