using UnityEngine;

public class ExtSetAsClickableObject : MonoBehaviour
{
    public GameObject target;
    private void Awake()
    {
        // Adds ShowHintClickMe by type name before this component removes itself.
        gameObject.AddComponent(System.Type.GetType("ShowHintClickMe"));
        Destroy(this);	// Уничтожаем этот компонент, так как на нём ничего делать не нужно.
    }
}
