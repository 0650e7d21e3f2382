using System.Collections.Generic;

/// <summary>
/// Одна в списке комплекта
/// </summary>
[System.Serializable]
public class SetItem
{
    //ID в проекте, любое
    public string id;
    /// <summary>
    /// Название комплекта
    /// </summary>
    public string caption;
    /// <summary>
    /// Набор ID поверхностей
    /// </summary>
    public List<string> lotids;
    /// <summary>
    /// Мапинг для переопределения параметров у поверхностей
    /// @units {Material}
    /// </summary>
    public ComponentMapping mapping;
    /// <summary>
    /// Цвет был задеан
    /// </summary>
    public bool colored = true;

    public SetItem()
    { }

    /// <summary>
    /// id comes from containerId; mapping and lotids stay null when the surface has no matMod or
    /// lot, and colored stays true.
    /// </summary>
    public SetItem(FSSurface color)
    {
        id = color.containerId;
        if (color.matMod != null)
        {
            mapping = new ComponentMapping(color.matMod);
        }
        if (color.lot != null)
        {
            // Holds exactly one id, that of the surface's lot.
            lotids = new List<string>() { color.lot.id };
        }
    }
}
