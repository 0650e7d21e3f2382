// Stand-in for Unity's StyleColor (UnityEngine.UIElements): a style colour or a keyword.
using System;

namespace UnityEngine.UIElements
{
    public struct StyleColor : IEquatable<StyleColor>
    {
        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { value = Color.clear; this.keyword = keyword; }

        public static implicit operator StyleColor(StyleKeyword keyword) { return new StyleColor(keyword); }
        public static implicit operator StyleColor(Color v) { return new StyleColor(v); }
        public static bool operator ==(StyleColor lhs, StyleColor rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleColor lhs, StyleColor rhs) { return !(lhs == rhs); }
        public bool Equals(StyleColor other) { return other == this; }
        public override bool Equals(object obj) { return obj is StyleColor c && Equals(c); }
        public override int GetHashCode() { return value.GetHashCode() * 397 ^ (int)keyword; }
        public override string ToString() { return keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString(); }
    }
}
