// The start scene (see SceneManagers.cs), the rest of FloorsManager's floors window: its "add floor" button, and in a
// floor's row (the template FloorsManager copies for each floor) the copy button, the height and floor thickness fields
// with their group and its "apply to all floors" button, and the listeners that the window's prefab wires to FloorController's own methods.
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void FloorsControls(FloorsManager floors)
    {
        var window = floors.flTG.transform.parent.gameObject;
        UIButton(window, "AddFloor", "Text", floors.AddFloorLocal);
        var floor = floors.flObj;
        var controller = floor.GetComponent<FloorController>();
        var copy = UIObject(floor, "Copy");
        copy.AddComponent<Button>();
        UIText(copy, "Text");
        var heights = UIObject(floor, "Heights");
        controller.heightInputCG = heights.AddComponent<CanvasGroup>();
        controller.height = UIInput(heights, "Height");
        controller.floorThickness = UIInput(heights, "FloorThickness");
        var applyToAll = UIObject(heights, "ApplyToAll");
        applyToAll.AddComponent<Button>();
        UIText(applyToAll, "Text");
        floor.AddComponent<FloorRow>();
    }
}

// A floor's row: its controls call its own FloorController, as the listeners of the window's prefab do in each copy that
// Unity makes of it (the stand-in's Instantiate copies no listeners, so each copy wires its own when it wakes).
sealed class FloorRow : MonoBehaviour
{
    void Awake()
    {
        var floor = GetComponent<FloorController>();
        floor.myToggle.onValueChanged.AddListener(on => floor.onSwitchToggle = on);
        floor.myField.onEndEdit.AddListener(floor.UpdateFloorName);
        floor.up_b.onClick.AddListener(() => floor.PlaceFloor(1));
        floor.down_b.onClick.AddListener(() => floor.PlaceFloor(-1));
        floor.delete_b.onClick.AddListener(floor.DestroyFloor);
        transform.Find("Copy").GetComponent<Button>().onClick.AddListener(floor.CopyThisFloor);
        floor.height.onEndEdit.AddListener(floor.SetupHeight);
        floor.floorThickness.onEndEdit.AddListener(floor.SetupFloorThickness);
        transform.Find("Heights/ApplyToAll").GetComponent<Button>().onClick.AddListener(floor.ApplyToAll);
    }
}
