using UnityEngine;

namespace TestBuild
{
    /// <summary>
    /// Window building helpers as the image constructor names them; the work is TestWBuild's.
    /// </summary>
    public static class Extentions
    {
        /// <summary>
        /// Width and height of a window contour.
        /// </summary>
        public static Vector2 ProfileSize(Vector3[] points)
        {
            // Forwards unchanged, so the result is whatever TestWBuild.ProfileSize returns.
            return TestWBuild.ProfileSize(points);
        }
    }
}
