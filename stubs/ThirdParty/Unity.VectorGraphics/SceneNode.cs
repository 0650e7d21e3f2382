// Stand-in for Unity Vector Graphics' SceneNode: a node of the vector scene, with its shapes and child nodes (coordinates already in scene space).
using System.Collections.Generic;

namespace Unity.VectorGraphics
{
    public class SceneNode
    {
        public List<SceneNode> Children { get; set; }

        public List<Shape> Shapes { get; set; }
    }
}
