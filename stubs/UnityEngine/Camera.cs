// Stand-in for the Unity engine, written from the game's calls: an orthographic Camera with the
// screen/world conversions, and Screen (1920x1080 unless the host sets another size).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? aspectSet;

        /// <summary>
        /// New cameras start orthographic here, where Unity's start in perspective, and the
        /// conversions below use orthographic math whatever this flag holds.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Color backgroundColor { get; set; }
        public float aspect { get { return aspectSet ?? (float)Screen.width / Screen.height; } set { aspectSet = value; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.objects)
                {
                    if (go.destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                    if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }

        // Orthographic view: screen centre is the camera's position; half the screen height is orthographicSize.
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float h = orthographicSize, w = h * aspect;
            var local = new Vector3((screen.x / Screen.width * 2f - 1f) * w, (screen.y / Screen.height * 2f - 1f) * h, screen.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            float h = orthographicSize, w = h * aspect;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            return new Vector3((local.x / w + 1f) * 0.5f * Screen.width, (local.y / h + 1f) * 0.5f * Screen.height, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            return ScreenToWorldPoint(new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z));
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, nearClipPlane)), transform.forward);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen = true)
        {
            // The fullscreen argument is ignored.
            Screen.width = width;
            Screen.height = height;
        }
    }
}
