using UnityEngine;
/// <summary>
/// Окна проталкиваем под потолок для ТВ и других шкафов
/// </summary>
public class WindowToAllHeight : MonoBehaviour {
    UFWindow target;
    float delta = 0.03f;

    void Start() {
        target = gameObject.GetComponent<UFWindow>();
    }

    void Update() {
        target.over_floor = delta;
        // The window spans the wall minus delta at the top and bottom; a 2.7 wall with delta 0.03
        // gives height 2.64, starting 0.03 up.
        target.height = UGlobalParameters.wallHeight - delta * 2;
    }

    void SetValue (string val) {
        float d = 0;
        
        // An unparsable value keeps the previous delta.
        if (FUtilities.FloatTryParse(val, out d)) {
            delta = d;
        }
    }
}
