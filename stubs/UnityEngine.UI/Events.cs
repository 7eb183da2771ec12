// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): runtime listeners plus "persistent"
// calls as a scene would hold them, kept as (target, method name, static argument) fields so
// Instantiate remaps them. Does NOT do: dynamic arguments (generic UnityEvent<T>), call states, or
// editor serialization.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;
    }

    public class UnityEvent
    {
        UnityAction m_Runtime;   // delegates are not cloned by Instantiate (as in Unity)
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void AddListener(UnityAction call) { m_Runtime += call; }


        // Stand-in: what a listener wired in the editor is: a method by name, with no parameters or
        // with the one static argument given, on the target component or (for a GameObject target)
        // on each of its components.
        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                var go = call.target as GameObject;
                bool found = false;
                if (go == null)
                    found = Call(call.target, call.method, call.argument);
                else
                    foreach (var c in go.GetComponents<Component>())
                        found |= Call(c, call.method, call.argument);
                if (!found)
                    Debug.LogError("UnityEvent: no method " + call.method + "() on " + call.target.name);
            }
            if (m_Runtime != null)
                m_Runtime();
        }

        static bool Call(object target, string method, object argument)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var types = argument == null ? Type.EmptyTypes : new[] { argument.GetType() };
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, flags, null, types, null);
                if (m != null)
                {
                    m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, argument == null ? null : new[] { argument }, null);
                    return true;
                }
            }
            return false;
        }
    }
}
