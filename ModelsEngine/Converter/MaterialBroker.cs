/*
 * Declares the receiver that a converted object's component uses to get its material's name,
 * textures, color and tiling from the converter.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace ModelsEngine.Converter {
    public interface IMaterialBroker {
        /// <summary>
        /// The converter calls this once per built material, after the single texture setters, and
        /// passes 0 for angle.
        /// </summary>
        void SetParameters(string name, Texture mainTexture, Color color, float angle, Vector2 mainTextureScale, Vector2 mainTextureOffset, Texture lightmap);
        void SetName(string name);
        void SetMainTexture(Texture mainTexture);
        void SetColor(Color color);
        void SetAngle(float angle);
        void SetMainTextureScale(Vector2 mainTextureScale);
        void SetMainTextureOffset(Vector2 mainTextureOffset);
        void SetLightmap(Texture lightmap);
    }
}
