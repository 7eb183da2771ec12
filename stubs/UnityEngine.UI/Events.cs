// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners plus
// "persistent" calls as a scene would hold them, kept as (target, method name, static argument) fields so
// Instantiate remaps them; a persistent call without a static argument of a UnityEvent<T0> gets the value
// when its method takes one (a dynamic call). Does NOT do: call states, or editor serialization.
using System;
using System.Collections.Generic;
using System.Linq;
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

    public abstract class UnityEventBase
    {
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Stand-in: what a listener wired in the editor is: a method by name, with the static argument
        // given, or the event's value, or no parameters, on the target component or (for a GameObject
        // target) on each of its components.
        public void AddPersistentListener(Object target, string method, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                    continue;
                var go = call.target as GameObject;
                var values = call.argument == null ? args : new[] { call.argument };
                bool found = false;
                if (go == null)
                    found = Call(call.target, call.method, values);
                else
                    foreach (var c in go.GetComponents<Component>())
                        found |= Call(c, call.method, values);
                if (!found)
                    Debug.LogError("UnityEvent: no method " + call.method + "() on " + call.target.name);
            }
        }

        static bool Call(object target, string method, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, flags, null, args.Select(a => a.GetType()).ToArray(), null)
                    ?? t.GetMethod(method, flags, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
                    return true;
                }
            }
            return false;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        UnityAction m_Runtime;   // delegates are not cloned by Instantiate (as in Unity)

        public void AddListener(UnityAction call) { m_Runtime += call; }

        public void Invoke()
        {
            InvokePersistent();
            if (m_Runtime != null)
                m_Runtime();
        }
    }

    // As Toggle's and Dropdown's onValueChanged (bool, int).
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) { InvokePersistent(arg0); }
    }
}
