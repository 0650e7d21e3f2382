// Stand-in for Unity's Hash128 (UnityEngine): a real 128-bit hash built up by Append (MurmurHash3 x64 mixing).
using System;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0;
        ulong u64_1;

        public void Append(string data) => Mix(Encoding.UTF8.GetBytes(data ?? ""));

        public void Append(int val) => Mix(BitConverter.GetBytes(val));

        public void Append(float val) => Mix(BitConverter.GetBytes(val));

        // Runs the bytes through MurmurHash3 x64-128, seeded with the hash so far.
        void Mix(byte[] data)
        {
            const ulong c1 = 0x87c37b91114253d5UL, c2 = 0x4cf5ad432745937fUL;
            ulong h1 = u64_0, h2 = u64_1;
            int blocks = data.Length / 16;
            for (int i = 0; i < blocks; i++)
            {
                ulong k1 = BitConverter.ToUInt64(data, i * 16), k2 = BitConverter.ToUInt64(data, i * 16 + 8);
                k1 *= c1; k1 = Rotl(k1, 31); k1 *= c2; h1 ^= k1;
                h1 = Rotl(h1, 27); h1 += h2; h1 = h1 * 5 + 0x52dce729;
                k2 *= c2; k2 = Rotl(k2, 33); k2 *= c1; h2 ^= k2;
                h2 = Rotl(h2, 31); h2 += h1; h2 = h2 * 5 + 0x38495ab5;
            }
            ulong t1 = 0, t2 = 0;
            int tail = blocks * 16, rest = data.Length - tail;
            for (int i = rest - 1; i >= 8; i--) t2 = (t2 << 8) | data[tail + i];
            for (int i = Math.Min(rest, 8) - 1; i >= 0; i--) t1 = (t1 << 8) | data[tail + i];
            if (rest > 8) { t2 *= c2; t2 = Rotl(t2, 33); t2 *= c1; h2 ^= t2; }
            if (rest > 0) { t1 *= c1; t1 = Rotl(t1, 31); t1 *= c2; h1 ^= t1; }
            h1 ^= (ulong)data.Length; h2 ^= (ulong)data.Length;
            h1 += h2; h2 += h1;
            h1 = Fmix(h1); h2 = Fmix(h2);
            h1 += h2; h2 += h1;
            u64_0 = h1;
            u64_1 = h2;
        }

        static ulong Rotl(ulong x, int r) => (x << r) | (x >> (64 - r));

        static ulong Fmix(ulong k)
        {
            k ^= k >> 33; k *= 0xff51afd7ed558ccdUL;
            k ^= k >> 33; k *= 0xc4ceb9fe1a85ec53UL;
            k ^= k >> 33;
            return k;
        }

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;

        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);

        public override int GetHashCode() => (u64_0 ^ u64_1).GetHashCode();

        public override string ToString() => u64_0.ToString("x16") + u64_1.ToString("x16");
    }
}
