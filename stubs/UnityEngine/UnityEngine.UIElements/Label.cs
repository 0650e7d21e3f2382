// Stand-in for Unity's Label (UnityEngine.UIElements): a text element.
namespace UnityEngine.UIElements
{
    public class Label : TextElement
    {
        public new class UxmlFactory : UxmlFactory<Label, UxmlTraits> { }
        public new class UxmlTraits : TextElement.UxmlTraits { }

        public Label() : this(string.Empty) { }
        public Label(string text) { AddToClassList("unity-text-element"); AddToClassList("unity-label"); this.text = text; }
    }
}
