// Stand-in for Unity's CreationContext (UnityEngine.UIElements): what is being built while a UXML tree is cloned.
namespace UnityEngine.UIElements
{
    public struct CreationContext
    {
        public static readonly CreationContext Default = new CreationContext();

        public VisualElement target { get; private set; }
        public VisualTreeAsset visualTreeAsset { get; private set; }

        internal CreationContext(VisualElement target, VisualTreeAsset vta)
        {
            this.target = target;
            visualTreeAsset = vta;
        }
    }
}
