// Stand-in for Unity Vector Graphics' Scene: the tree of nodes an SVG document was read into.
namespace Unity.VectorGraphics
{
    public class Scene
    {
        public SceneNode Root { get; set; }
    }
}
