/// <summary>
/// Which view a project is shown in.
/// </summary>
public enum ProjectViewMode
{
    /// <summary>
    /// Project.In3D is true for InPre3D and In3D only.
    /// </summary>
    In2D,
    InPre3D,
    InStartTo3D,
    In3D
}
