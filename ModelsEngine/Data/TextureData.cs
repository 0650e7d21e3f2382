/*
 * Carries a texture's id, name and raw bytes, and compares two of them field by field.
 */
namespace ModelsEngine.Data
{
    /// <summary>
    /// Full data of texture
    /// </summary>
    public struct TextureData
    {
        /// <summary>
        /// Unique texture id
        /// </summary>
        public int id;

        /// <summary>
        /// Texture name
        /// </summary>
        public string name;

        /// <summary>
        /// Texture bytes
        /// </summary>
        public byte[] bytes;

        public override bool Equals(object obj)
        {
            // The cast unboxes, so this throws on a null obj or an object of another type.
            TextureData other = (TextureData)obj;
            if (!id.Equals(other.id))
            {
                return false;
            }
            if (!Comparer.EqualsStrings(name, other.name))
            {
                return false;
            }
            // Bytes are compared one by one after a count check, so cost grows with texture size;
            // id and name are checked first so a mismatch returns early.
            if (!Comparer.EqualsIEnumerable(bytes, other.bytes))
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
