// Stand-in for Unity's Length (UnityEngine.UIElements): a length in pixels or percent.
using System;

namespace UnityEngine.UIElements
{
    public struct Length : IEquatable<Length>
    {
        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }

        public static Length Percent(float value) { return new Length(value, LengthUnit.Percent); }
        public static bool operator ==(Length lhs, Length rhs) { return lhs.value == rhs.value && lhs.unit == rhs.unit; }
        public static bool operator !=(Length lhs, Length rhs) { return !(lhs == rhs); }
        public bool Equals(Length other) { return other == this; }
        public override bool Equals(object obj) { return obj is Length l && Equals(l); }
        public override int GetHashCode() { return value.GetHashCode() ^ (int)unit; }
        public override string ToString() { return unit == LengthUnit.Percent ? value + "%" : value + "px"; }
    }
}
