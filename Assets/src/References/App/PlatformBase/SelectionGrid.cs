/*
 * Holds inspector-hidden, serialized grid state: a GUI skin, a list of BoolList values exposed
 * through Values, and the chosen cell.
 */
using UnityEngine;

using ZenFulcrum.EmbeddedBrowser;



[System.Serializable]
public class SelectionGrid {

    [SerializeField]
    [HideInInspector]
    public GUISkin skin;
    
    [SerializeField]
    [HideInInspector]
    internal System.Collections.Generic.List<BoolList> _values;
    public System.Collections.Generic.List<BoolList> Values {
        get {
            return _values;
        }
        // The setter ignores its value, so Values only ever returns _values.
        private set {
        }
    }

    /// <summary>
    /// Starts at (-1, -1), outside any zero-based index.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    public Vector2Int chosenCell = new Vector2Int(-1, -1);
}
