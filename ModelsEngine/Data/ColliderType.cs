using UnityEngine;

// ReSharper disable once CheckNamespace
namespace ModelsEngine.Data
{
    public enum ColliderType
    {
        /// <summary>
        /// As the first member, None is zero and so the default value.
        /// </summary>
        None,
        Box,
        Sphere,
        Capsule,
        Mesh,
    }
}
