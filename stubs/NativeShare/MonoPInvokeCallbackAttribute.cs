// Stands in for the iOS marker attribute on methods that native code calls back (global
// namespace, as the game names it). It marks only; nothing calls such methods here.
using System;

[AttributeUsage(AttributeTargets.Method)]
public class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
}
