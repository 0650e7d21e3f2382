// Stand-in for Unity's Camera (UnityEngine): real projection math between world, viewport and screen; rendering is a no-op.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? fixedAspect;
        Matrix4x4? fixedProjection;

        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        public bool allowHDR { get; set; } = true;

        public int targetDisplay { get; set; }

        public RenderTexture targetTexture { get; set; }

        // The normalized viewport rectangle on the screen (or on the target texture).
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin);
                float x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
        }

        // Width over height of the viewport, unless set.
        public float aspect
        {
            get
            {
                if (fixedAspect.HasValue) return fixedAspect.Value;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set => fixedAspect = value;
        }

        public void ResetAspect() => fixedAspect = null;

        public Matrix4x4 projectionMatrix
        {
            get => fixedProjection ?? BuildProjection();
            set => fixedProjection = value;
        }

        public void ResetProjectionMatrix() => fixedProjection = null;

        // The view always follows the transform here (no view matrix can be set), so there is nothing to reset.
        public void ResetWorldToCameraMatrix() { }

        Matrix4x4 BuildProjection()
        {
            Matrix4x4 m = new Matrix4x4();
            float n = nearClipPlane, f = farClipPlane;
            if (orthographic)
            {
                float top = orthographicSize, right = orthographicSize * aspect;
                m.m00 = 1f / right;
                m.m11 = 1f / top;
                m.m22 = -2f / (f - n);
                m.m23 = -(f + n) / (f - n);
                m.m33 = 1f;
            }
            else
            {
                float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                m.m00 = cot / aspect;
                m.m11 = cot;
                m.m22 = -(f + n) / (f - n);
                m.m23 = -2f * f * n / (f - n);
                m.m32 = -1f;
            }
            return m;
        }

        // Camera space here: x right, y up, z forward (distance in front of the camera).
        Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        Vector3 FromCameraSpace(Vector3 local) => transform.position + transform.rotation * local;

        // Half extents of the view at one unit of distance (perspective) or absolute (orthographic).
        Vector2 HalfExtents()
        {
            if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(t * aspect, t);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCameraSpace(position);
            Vector2 e = HalfExtents();
            float d = orthographic ? 1f : c.z;
            return new Vector3((c.x / (d * e.x) + 1f) * 0.5f, (c.y / (d * e.y) + 1f) * 0.5f, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 e = HalfExtents();
            float d = orthographic ? 1f : position.z;
            Vector3 c = new Vector3((position.x * 2f - 1f) * e.x * d, (position.y * 2f - 1f) * e.y * d, position.z);
            return FromCameraSpace(c);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        // A ray from the near plane through the point, as Unity's.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // Nothing is drawn; only a solid-colour clear is written into the target.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Clear(backgroundColor);
        }

        public bool RenderToCubemap(Cubemap cubemap)
        {
            if (cubemap == null) return false;
            if (clearFlags == CameraClearFlags.SolidColor) cubemap.Clear(backgroundColor);
            return true;
        }

        // Takes the other camera's settings, transform and layer.
        public void CopyFrom(Camera other)
        {
            if (other == null) throw new NullReferenceException();
            fieldOfView = other.fieldOfView;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            renderingPath = other.renderingPath;
            allowHDR = other.allowHDR;
            targetDisplay = other.targetDisplay;
            targetTexture = other.targetTexture;
            rect = other.rect;
            fixedAspect = other.fixedAspect;
            fixedProjection = other.fixedProjection;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            transform.localScale = other.transform.localScale;
            gameObject.layer = other.gameObject.layer;
        }
    }
}
