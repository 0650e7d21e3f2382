using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Скрипт для того, чтобы UI-элементы, разбитые по GridLayoutGroup в аутлайне и поисках, занимали только необходимую, а не стандартную ширину.
/// Можно юзать еще где-то
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(GridLayoutGroup))]
public class GridLayoutHelper : MonoBehaviour {
    RectTransform parentRT;
    Vector2 prevParentSize = Vector2.zero;
    GridLayoutGroup grid;

    /// <summary>
    /// The parent is read once. A later reparent is not followed.
    /// </summary>
    void Awake() {
        parentRT = transform.parent as RectTransform;
        grid = GetComponent<GridLayoutGroup>();
    }

    // Update is called once per frame
    void Update() {
        if (parentRT == null) {
            return;
        }

        // Recomputes only when the parent size changes, not every frame.
        if (this.prevParentSize == parentRT.rect.size) return; //размер не изменился - ничего не делаем

        prevParentSize = parentRT.rect.size;

        //делаем так, чтобы количество элементов в констрейнте было НЕ больше, чем нужное
        if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount) {
            // n cells take n*cell + (n-1)*spacing, so the count is (size+spacing)/(cell+spacing),
            // floored. Width 330, cell 100 and spacing 10 give floor(340/110) = 3. A parent
            // narrower than one cell gives 0.
            grid.constraintCount = Mathf.FloorToInt((prevParentSize.x + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x));
        } else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount) {
            grid.constraintCount = Mathf.FloorToInt((prevParentSize.y + grid.spacing.y) / (grid.cellSize.y + grid.spacing.y));
        }
    }
}
