// Stand-in for Unity's StyleLength (UnityEngine.UIElements): a style length or a keyword.
using System;

namespace UnityEngine.UIElements
{
    public struct StyleLength : IEquatable<StyleLength>
    {
        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleLength(float v) : this(new Length(v), StyleKeyword.Undefined) { }
        public StyleLength(Length v) : this(v, StyleKeyword.Undefined) { }
        public StyleLength(StyleKeyword keyword) : this(default(Length), keyword) { }
        StyleLength(Length v, StyleKeyword keyword) { value = v; this.keyword = keyword; }

        public static implicit operator StyleLength(StyleKeyword keyword) { return new StyleLength(keyword); }
        public static implicit operator StyleLength(float v) { return new StyleLength(v); }
        public static implicit operator StyleLength(Length v) { return new StyleLength(v); }
        public static bool operator ==(StyleLength lhs, StyleLength rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleLength lhs, StyleLength rhs) { return !(lhs == rhs); }
        public bool Equals(StyleLength other) { return other == this; }
        public override bool Equals(object obj) { return obj is StyleLength l && Equals(l); }
        public override int GetHashCode() { return value.GetHashCode() * 397 ^ (int)keyword; }
        public override string ToString() { return keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString(); }
    }
}
