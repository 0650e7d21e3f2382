// Stand-in for Unity's Visibility (UnityEngine.UIElements): whether an element is drawn.
namespace UnityEngine.UIElements
{
    public enum Visibility { Visible = 0, Hidden = 1 }
}
