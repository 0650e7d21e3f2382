// Stand-in for Unity's UQueryExtensions (UnityEngine.UIElements): Q and Query find elements by type, name and class, the element itself included, depth first.
namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {

        /// <summary>
        /// A null e gives null here; Unity throws ArgumentNullException.
        /// </summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return e.Query<T>(name, className).First();
        }

        public static VisualElement Q(this VisualElement e, string name = null, string className = null)
        {
            return e.Query<VisualElement>(name, className).First();
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null)
        {
            return new UQueryBuilder<VisualElement>(e, name, className == null ? null : new[] { className });
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            return new UQueryBuilder<T>(e, name, className == null ? null : new[] { className });
        }
    }
}
