// Stand-in for Unity's Background (UnityEngine.UIElements): the image of a background (texture or sprite).
using System;

namespace UnityEngine.UIElements
{
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }

        public static Background FromTexture2D(Texture2D t) { return new Background { texture = t }; }

        public static implicit operator Background(Texture2D v) { return FromTexture2D(v); }

        public static bool operator ==(Background lhs, Background rhs) { return lhs.texture == rhs.texture && lhs.sprite == rhs.sprite; }
        public static bool operator !=(Background lhs, Background rhs) { return !(lhs == rhs); }
        public bool Equals(Background other) { return other == this; }
        public override bool Equals(object obj) { return obj is Background b && Equals(b); }
        public override int GetHashCode() { return (texture != null ? texture.GetHashCode() : 0) ^ (sprite != null ? sprite.GetHashCode() : 0); }
    }
}
