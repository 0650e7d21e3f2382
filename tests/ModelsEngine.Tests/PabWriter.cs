using System;
using System.IO;
using System.Text;

namespace ModelsEngine.Tests
{
    // Writes .pab bytes in the layout that Bytes2ModelConverter reads (little-endian ints and floats, strings and arrays with an int length first).
    sealed class PabWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;

        public PabWriter() { w = new BinaryWriter(ms); }

        public byte[] ToArray() { w.Flush(); return ms.ToArray(); }
        /// <summary>
        /// Flush first so the position counts everything written so far.
        /// </summary>
        public long Position { get { w.Flush(); return ms.Position; } }

        public PabWriter Int(int v) { w.Write(v); return this; }
        public PabWriter Float(float v) { w.Write(v); return this; }
        public PabWriter Bool(bool v) { w.Write(v); return this; }
        public PabWriter Str(string s)
        {
            // Null becomes length -1 with no bytes after it, so it stays distinct from a
            // zero-length string.
            if (s == null) return Int(-1);
            var b = Encoding.UTF8.GetBytes(s);
            // Length is the UTF-8 byte count, not the char count: "é" writes 2, then two bytes.
            Int(b.Length);
            w.Write(b);
            return this;
        }
        public PabWriter Bytes(byte[] b) { Int(b.Length); w.Write(b); return this; }
        public PabWriter V2(float x, float y) => Float(x).Float(y);
        public PabWriter V3(float x, float y, float z) => Float(x).Float(y).Float(z);
        public PabWriter V4(float x, float y, float z, float ww) => Float(x).Float(y).Float(z).Float(ww);
        public PabWriter Ints(params int[] v) { Int(v.Length); foreach (var i in v) Int(i); return this; }
        public PabWriter Empty() => Int(0);
    }
}
