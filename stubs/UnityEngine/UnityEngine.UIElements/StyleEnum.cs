// Stand-in for Unity's StyleEnum<T> (UnityEngine.UIElements): a style enum value (display, position, visibility, ...) or a keyword.
using System;

namespace UnityEngine.UIElements
{
    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) { return new StyleEnum<T>(keyword); }
        public static implicit operator StyleEnum<T>(T v) { return new StyleEnum<T>(v); }
        public static bool operator ==(StyleEnum<T> lhs, StyleEnum<T> rhs) { return lhs.keyword == rhs.keyword && lhs.value.Equals(rhs.value); }
        public static bool operator !=(StyleEnum<T> lhs, StyleEnum<T> rhs) { return !(lhs == rhs); }
        public bool Equals(StyleEnum<T> other) { return other == this; }
        public override bool Equals(object obj) { return obj is StyleEnum<T> e && Equals(e); }
        public override int GetHashCode() { return value.GetHashCode() * 397 ^ (int)keyword; }
        public override string ToString() { return keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString(); }
    }
}
