/// <summary>
/// The plan object under the pointer: objects hover themselves in and out, selection takes the hovered one.
/// </summary>
public static class HoverManager
{
    public static POPObject Hovered { get; set; }

    /// <summary>The hovered object when it is locked (alone or by its group), else null.</summary>
    public static POPObject LockedHovered
    {
        get { return Hovered != null && Hovered.LockedByGroup ? Hovered : null; }
    }

    public static void Hover(POPObject pobj)
    {
        Hovered = pobj;
    }

    /// <summary>Drops the hover when the object (or the group it hovered for) is the hovered one.</summary>
    public static void UnHover(POPObject pobj)
    {
        // A member also clears a hover held by its group, since Hover stores myGroup in place of a
        // grouped member.
        if (pobj != null && (Hovered == pobj || Hovered == pobj.myGroup))
            Hovered = null;
    }
}
