using UnityEngine;

namespace ModelsEngine.Data
{
    /// <summary>
    /// Full data of material
    /// </summary>
    public struct MaterialData
    {
        /// <summary>
        /// Unique material id
        /// </summary>
        public int id;

        /// <summary>
        /// Material name
        /// </summary>
        public string name;

        /// <summary>
        /// Main texture scale
        /// </summary>
        public Vector2 mainTextureScale;

        /// <summary>
        /// Main texture offset
        /// </summary>
        public Vector2 mainTextureOffset;
        
        /// <summary>
        /// Unique main texture id
        /// </summary>
        public int mainTextureId;

        /// <summary>
        /// Unique lightmap texture id
        /// </summary>
        public int lightmapTextureId;

        /// <summary>
        /// Material color
        /// </summary>
        public Color color;

        /// <summary>
        /// Material shader name
        /// </summary>
        public string shaderName;

        /// <summary>
        /// Is material MainRenderer
        /// </summary>
        public bool mrEnabled;

        /// <summary>
        /// Equality is exact, field by field. Strings compare by ordinal value with null matching
        /// only null. Color and the Vector2 values compare per component with no tolerance.
        /// </summary>
        public override bool Equals(object obj)
        {
            MaterialData other = (MaterialData)obj;
            if (!id.Equals(other.id))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(name, other.name))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(shaderName, other.shaderName))
            {
                return false;
            }
            if (!color.Equals(other.color))
            {
                return false;
            }
            // Texture ids are compared only as numbers; the textures themselves are not looked at.
            // Two materials that point at identical images under different ids are unequal.
            if (!lightmapTextureId.Equals(other.lightmapTextureId))
            {
                return false;
            }
            // Both texture ids are resolved through ModelData.GetTextureDataById, which returns a
            // default TextureData when no id matches.
            if (!mainTextureId.Equals(other.mainTextureId))
            {
                return false;
            }
            if (!mainTextureOffset.Equals(other.mainTextureOffset))
            {
                return false;
            }
            if (!mainTextureScale.Equals(other.mainTextureScale))
            {
                return false;
            }
            if (!mrEnabled.Equals(other.mrEnabled))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
