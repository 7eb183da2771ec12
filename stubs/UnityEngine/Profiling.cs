// Stand-in for UnityEngine.Profiling.Profiler (memory numbers from the .NET GC and the process) and
// UnityEngine.Serialization.FormerlySerializedAsAttribute (a marker). Does NOT: profile or sample anything.
using System;

namespace UnityEngine.Profiling
{
    public sealed class Profiler
    {
        public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }
        public static long GetMonoHeapSizeLong() { return GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemoryLong() { return Environment.WorkingSet; }
        public static long GetTotalUnusedReservedMemoryLong() { return Math.Max(0, Environment.WorkingSet - GC.GetTotalMemory(false)); }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
