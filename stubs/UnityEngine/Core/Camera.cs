// Stand-in for the engine's Camera: projection settings and a simple pinhole mapping; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public int cullingMask { get; set; } = -1;

        public float depth { get; set; }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public float aspect
        {
            get { return (float)Screen.width / Math.Max(1, Screen.height); }
        }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        public static Camera current
        {
            get { return main; }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float half = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            float z = local.z;
            if (Math.Abs(z) < 1e-6f)
            {
                z = 1e-6f;
            }
            float nx = local.x / (z * half * aspect);
            float ny = local.y / (z * half);
            return new Vector3((nx * 0.5f + 0.5f) * pixelWidth, (ny * 0.5f + 0.5f) * pixelHeight, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float half = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            float nx = position.x / pixelWidth * 2f - 1f;
            float ny = position.y / pixelHeight * 2f - 1f;
            Vector3 local = new Vector3(nx * half * aspect * position.z, ny * half * position.z, position.z);
            return transform.TransformPoint(local);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            Vector3 o = transform.position;
            return new Ray(o, (p - o).normalized);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ScreenPointToRay(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
        }

        public void Render()
        {
        }
    }
}
