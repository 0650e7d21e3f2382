using System;

/// <summary>
/// Marks a field of a plan object that holds the state of its current editing phase (drawing, dragging)
/// rather than data of the object.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ME_FazeAttribute : Attribute
{
}
