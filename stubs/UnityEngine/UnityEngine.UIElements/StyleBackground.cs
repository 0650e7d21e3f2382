// Stand-in for Unity's StyleBackground (UnityEngine.UIElements): a background image or a keyword.
using System;

namespace UnityEngine.UIElements
{
    public struct StyleBackground : IEquatable<StyleBackground>
    {
        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }

        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public static implicit operator StyleBackground(StyleKeyword keyword) { return new StyleBackground(keyword); }
        public static implicit operator StyleBackground(Background v) { return new StyleBackground(v); }
        public static implicit operator StyleBackground(Texture2D v) { return new StyleBackground(v); }
        public static bool operator ==(StyleBackground lhs, StyleBackground rhs) { return lhs.keyword == rhs.keyword && lhs.value == rhs.value; }
        public static bool operator !=(StyleBackground lhs, StyleBackground rhs) { return !(lhs == rhs); }
        public bool Equals(StyleBackground other) { return other == this; }
        public override bool Equals(object obj) { return obj is StyleBackground b && Equals(b); }
        public override int GetHashCode() { return value.GetHashCode() * 397 ^ (int)keyword; }
    }
}
