using UnityEngine;

/// <summary>
/// An object ObjectsPool can keep for reuse: it knows the helper that made it and the transform to park.
/// </summary>
public interface IPoolable
{
    PoolableObjectsHelper Helper { get; set; }
    /// <summary>
    /// The lowercase name is part of the contract; implementers must match it.
    /// </summary>
    Transform thisTransform { get; }
}
