/*
 * Serializes Int32 arrays with UNet's NetworkWriter and NetworkReader as a UInt16 element count
 * followed by each element as a packed UInt32. The reader matches _WriteArrayInt32_None and ats,
 * att and atu, whose bodies are identical to it, so any of them can feed it. A null array is
 * written as count 0 and read back as an empty array, not null.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Unity
{
    public class GeneratedNetworkCode
    {
        public static Int32[] _ReadArrayInt32_None(NetworkReader reader)
        {
            // The count is read as a UInt16, so one array carries at most 65535 elements.
            UInt16 count = reader.ReadUInt16();
            if (count == 0)
            {
                return new Int32[0];
            }
            Int32[] value = new Int32[count];
            for (UInt16 index = 0; index < value.Length; index += 1)
            {
                // Packed encoding uses fewer bytes for small values; a negative such as -1 travels
                // as 4294967295 in the longest form, and the cast restores -1.
                value[index] = (Int32)reader.ReadPackedUInt32();
            }
            return value;
        }
        
        public static void _WriteArrayInt32_None(NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            for (UInt16 index = 0; index < value.Length; index += 1)
            {
                writer.WritePackedUInt32((UInt32)value[index]);
            }
        }
        
        public static void ats(NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            for (UInt16 index = 0; index < value.Length; index += 1)
            {
                writer.WritePackedUInt32((UInt32)value[index]);
            }
        }
        
        public static void att(NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            for (UInt16 index = 0; index < value.Length; index += 1)
            {
                writer.WritePackedUInt32((UInt32)value[index]);
            }
        }

        public static void atu(NetworkWriter writer, Int32[] value)
        {
            if (value == null)
            {
                writer.Write((UInt16)0);
                return;
            }
            writer.Write((UInt16)value.Length);
            for (UInt16 index = 0; index < value.Length; index += 1)
            {
                writer.WritePackedUInt32((UInt32)value[index]);
            }
        }
    }
}
