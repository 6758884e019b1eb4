// Part of the plain stand-in of the Android host (the device): java.util.BitSet, as WifiConfiguration's Allowed* sets.
using System;
using System.Collections.Generic;

namespace Java.Util
{
    public class BitSet
    {
        private readonly HashSet<int> m_bits = new HashSet<int>();

        public void Set(int bitIndex)
        {
            if (bitIndex < 0) throw new ArgumentOutOfRangeException(nameof(bitIndex));
            m_bits.Add(bitIndex);
        }

        public void Clear(int bitIndex)
        {
            m_bits.Remove(bitIndex);
        }

        public bool Get(int bitIndex)
        {
            return m_bits.Contains(bitIndex);
        }
    }
}
