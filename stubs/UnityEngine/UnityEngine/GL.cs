// Stand-in for Unity's GL (UnityEngine): immediate-mode drawing; nothing is drawn here, so every call is a no-op.
namespace UnityEngine
{
    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int LINES = 1;
        public const int QUADS = 7;

        public static bool invertCulling { get; set; }

        public static void Begin(int mode) { }

        public static void End() { }

        public static void Vertex(Vector3 v) { }

        public static void Color(Color c) { }

        public static void PushMatrix() { }

        public static void PopMatrix() { }

        public static void LoadPixelMatrix() { }

        public static void LoadProjectionMatrix(Matrix4x4 mat) { }

        public static void Viewport(Rect pixelRect) { }
    }
}
