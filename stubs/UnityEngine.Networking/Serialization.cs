// Stand-in for UNET's NetworkWriter / NetworkReader (a byte buffer with UNET's little-endian and packed-uint
// encodings, only the calls src makes) and SyncList / SyncListInt (a list whose Callback fires on each change).
// Does not: send or receive anything, other value types, SyncList serialization.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The writer and reader share UNET's byte layout: a ushort goes low byte first, and a packed
    /// uint takes one to five bytes, with its first byte choosing the width, so 300 is written as
    /// 241, 60 and read back as 240 + 256·0 + 60. The reader keeps its position between calls, so
    /// reads must follow the order of the writes.
    /// </summary>
    public class NetworkWriter
    {
        readonly List<byte> m_Buffer = new List<byte>();

        public byte[] ToArray() { return m_Buffer.ToArray(); }

        public void Write(ushort value)
        {
            m_Buffer.Add((byte)value);
            m_Buffer.Add((byte)(value >> 8));
        }

        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) { m_Buffer.Add((byte)value); return; }
            if (value <= 2287)
            {
                m_Buffer.Add((byte)((value - 240) / 256 + 241));
                m_Buffer.Add((byte)((value - 240) % 256));
                return;
            }
            if (value <= 67823)
            {
                m_Buffer.Add(249);
                m_Buffer.Add((byte)((value - 2288) / 256));
                m_Buffer.Add((byte)((value - 2288) % 256));
                return;
            }
            int count = value <= 0xFFFFFF ? 3 : 4;
            m_Buffer.Add((byte)(247 + count));
            for (int i = 0; i < count; i++) m_Buffer.Add((byte)(value >> (8 * i)));
        }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        int m_Pos;

        public NetworkReader(byte[] buffer) { m_Buffer = buffer; }

        byte ReadByte() { return m_Buffer[m_Pos++]; }

        public ushort ReadUInt16() { return (ushort)(ReadByte() | ReadByte() << 8); }

        public uint ReadPackedUInt32()
        {
            uint a0 = ReadByte();
            if (a0 < 241) return a0;
            uint a1 = ReadByte();
            if (a0 <= 248) return 240 + 256 * (a0 - 241) + a1;
            uint a2 = ReadByte();
            if (a0 == 249) return 2288 + 256 * a1 + a2;
            uint a3 = ReadByte();
            if (a0 == 250) return a1 | a2 << 8 | a3 << 16;
            return a1 | a2 << 8 | a3 << 16 | (uint)ReadByte() << 24;
        }
    }

    public abstract class SyncList<T> : IEnumerable<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
        public delegate void SyncListChanged(Operation op, int itemIndex);

        readonly List<T> m_Objects = new List<T>();
        public SyncListChanged Callback { get; set; }

        void Changed(Operation op, int itemIndex) { if (Callback != null) Callback(op, itemIndex); }

        public void Add(T item)
        {
            m_Objects.Add(item);
            Changed(Operation.OP_ADD, m_Objects.Count - 1);
        }

        public bool Remove(T item)
        {
            int index = m_Objects.IndexOf(item);
            if (index < 0) return false;
            m_Objects.RemoveAt(index);
            Changed(Operation.OP_REMOVE, 0);
            return true;
        }

        public void Clear()
        {
            m_Objects.Clear();
            Changed(Operation.OP_CLEAR, 0);
        }

        public bool Contains(T item) { return m_Objects.Contains(item); }
        public int IndexOf(T item) { return m_Objects.IndexOf(item); }
        public IEnumerator<T> GetEnumerator() { return m_Objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SyncListInt : SyncList<int> { }
}
