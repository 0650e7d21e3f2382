using UnityEngine;

/// <summary>
/// An object that a selection frame can be drawn around.
/// </summary>
public interface IFrameable
{
    /// <summary>
    /// Gives the frame's axes, size and the transform it follows. False means no frame.
    /// </summary>
    bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans);
}
