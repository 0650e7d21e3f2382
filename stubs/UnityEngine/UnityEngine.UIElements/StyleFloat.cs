// Stand-in for Unity's StyleFloat (UnityEngine.UIElements): a style number or a keyword.
using System;

namespace UnityEngine.UIElements
{
    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public float value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0f; this.keyword = keyword; }

        public static implicit operator StyleFloat(StyleKeyword keyword) { return new StyleFloat(keyword); }
        public static implicit operator StyleFloat(float v) { return new StyleFloat(v); }
        public static bool operator ==(StyleFloat lhs, StyleFloat rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleFloat lhs, StyleFloat rhs) { return !(lhs == rhs); }
        public bool Equals(StyleFloat other) { return other == this; }
        public override bool Equals(object obj) { return obj is StyleFloat f && Equals(f); }
        public override int GetHashCode() { return value.GetHashCode() * 397 ^ (int)keyword; }
        public override string ToString() { return keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString(); }
    }
}
