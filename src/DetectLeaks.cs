using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Counts of live objects for GameManager's leak dump, most first.
/// </summary>
public static class DetectLeaks
{
    // Live components by type name.
    public static List<KeyValuePair<string, int>> FindAllObjects()
    {
        return Count(GameObject.FindObjectsOfType<Component>().Select(c => c.GetType().Name));
    }

    // Live tanks by object name.
    public static List<KeyValuePair<string, int>> FindAllSetupObjects()
    {
        return Count(GameObject.FindObjectsOfType<TankSetup>().Select(s => s.name));
    }

    static List<KeyValuePair<string, int>> Count(IEnumerable<string> names)
    {
        return names.GroupBy(n => n)
            .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
            .OrderByDescending(p => p.Value)
            .ToList();
    }
}
