// Stand-in for Unity's ITextSelection (UnityEngine.UIElements): whether the text of an element can be selected.
namespace UnityEngine.UIElements
{
    public interface ITextSelection
    {
        bool isSelectable { get; set; }
    }
}
