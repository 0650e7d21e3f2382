/*
 * Builds the size display for an object. Each CreateSizeDrawer overload makes a new empty
 * GameObject, attaches the drawer component that fits the target kind and stores the target on it.
 * The POPObject overload chooses the overload from the runtime type. The two static helpers create
 * the labels those drawers show: a world-space TextMeshPro under a given object, or a screen
 * TextMeshProUGUI cloned from a UI template.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// создает объект для вывода размера и добавляет к нему нужный контроллер
/// </summary>
public class SizeDrawerManager : MonoBehaviour {
    /// <summary>
    /// создание для проема (окно или дверь)
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(UFHole hole) {
        // A hole that is not a UFWindow goes to the door overload; if it is not a UFDoor either,
        // the cast gives null and the drawer gets a null hole.
        if (hole as UFWindow != null)
            return CreateSizeDrawer(hole as UFWindow);
        else
            return CreateSizeDrawer(hole as UFDoor);
    }
    /// <summary>
    /// создание двери
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(UFDoor _d) {
        // Doors and windows get the same HoleSizeDrawer; only the GameObject name differs.
        GameObject g = new GameObject("DoorSizeDrawer");
        HoleSizeDrawer sd = g.AddComponent<HoleSizeDrawer>();
        sd.hole = _d;
        return sd;
    }
    /// <summary>
    /// создание окон
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(UFWindow _d) {
        GameObject g = new GameObject("WindowSizeDrawer");
        HoleSizeDrawer sd = g.AddComponent<HoleSizeDrawer>();
        sd.hole = _d;
        return sd;
    }
    /// <summary>
    /// создание для фурнитуры
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(FurnitureControl _d) {
        GameObject g = new GameObject("FurnSizeDrawer");
        FurnSizeDrawer sd = g.AddComponent<FurnSizeDrawer>();
        sd.furn = _d;
        return sd;
    }
    /// <summary>
    /// создание для групп
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(GroupControl _d) {
        GameObject g = new GameObject("GroupSizeDrawer");
        GroupSizeDrawer sd = g.AddComponent<GroupSizeDrawer>();
        sd.group = _d;
        return sd;
    }
    /// <summary>
    /// создание для менюшки с поверхностями
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(ShapeSizeChanger _d) {
        GameObject g = new GameObject("SurfaceDesignSizeDrawler");
        SurfaceDesignSizeDrawler sd = g.AddComponent<SurfaceDesignSizeDrawler>();
        sd.shapeSizeChanger = _d;
        return sd;
    }
    /// <summary>
    /// для стола
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(Transform _d) {
        GameObject g = new GameObject("FurnSizeDrawer");
        TableSizeDrawer sd = g.AddComponent<TableSizeDrawer>();
        sd._table = _d;
        return sd;
    }
    /// <summary>
    /// создание по типу объекта
    /// </summary>
    public static SizeDrawerCommon CreateSizeDrawer(POPObject popj) {
        SizeDrawerCommon sd;
        // Order matters here: window and door are tested before the general UFHole branch, and the
        // UFHole branch passes back through the hole overload, which tests for a window again.
        if (popj is FurnitureControl)
            sd = CreateSizeDrawer(popj as FurnitureControl);
        else if (popj is GroupControl)
            sd = CreateSizeDrawer(popj as GroupControl);
        else if (popj is UFWindow)
            sd = CreateSizeDrawer(popj as UFWindow);
        else if (popj is UFDoor)
            sd = CreateSizeDrawer(popj as UFDoor);
        else if (popj is UFHole)
            sd = CreateSizeDrawer(popj as UFHole);
        else {
            // Unsupported types return null, so callers must check the result.
            sd = null;
            Debug.Log("Для этого типа непредусмотрен вывод размера " + popj.name + " type: " + popj.GetType());
        }
        return sd;
    }
    /// <summary>
    /// создает текст
    /// </summary>
    public static TextMeshPro CreateTextmesh(GameObject _g) {
        if (_g == null)
            return null;
        // The label is a clone of the simpleLabel prefab, set to the world origin (position, not
        // localPosition), placed on the WallSizes layer, and given font size 26 and the wall
        // colour.
        GameObject g = Instantiate(UGlobalParameters.handler.simpleLabel);
        g.transform.parent = _g.transform;
        g.transform.position = Vector3.zero;
        g.layer = LayerMask.NameToLayer("WallSizes");
        TextMeshPro text = g.GetComponent<TextMeshPro>();
        text.fontSize = 26f;
        text.color = UGlobalParameters.handler.wallColor;

        return text;
    }
    /// <summary>
    /// текст
    /// </summary>
    public static TextMeshProUGUI CreateSizeText() {
        // Clones the furnSize template beside itself under the same parent and activates it. The
        // search includes inactive children, and the drawers treat the returned text's parent as
        // the RectTransform they move and later destroy.
        GameObject l = Instantiate(UGlobalParameters.handler.furnSize, UGlobalParameters.handler.furnSize.transform.parent) as GameObject;
        l.SetActive(true);
        return l.GetComponentInChildren<TextMeshProUGUI>(true);
    }
}
