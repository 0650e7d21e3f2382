using UnityEngine;



// One row of SelectionGrid's cells (Unity serializes no list of lists, so rows are wrapped).
[System.Serializable]
public class BoolList {

    /// <summary>
    /// Public and serialized so that Unity stores each row's cells.
    /// </summary>
    [SerializeField]
    public System.Collections.Generic.List<bool> list = new System.Collections.Generic.List<bool>();
}
