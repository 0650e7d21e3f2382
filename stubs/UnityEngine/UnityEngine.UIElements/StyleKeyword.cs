// Stand-in for Unity's StyleKeyword (UnityEngine.UIElements): Undefined means a style value holds an explicit value; Null clears it.
namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined = 0, Null = 1, Auto = 2, None = 3, Initial = 4 }
}
