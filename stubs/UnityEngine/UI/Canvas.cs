// Stand-in for Unity's UnityEngine.Canvas, RenderMode, CanvasGroup and RectTransformUtility.
// UI here is laid out in screen pixels, as on a screen-space canvas: a RectTransform's world x and y are its screen
// position. A camera given to RectTransformUtility is used only for world-space canvases and for 3D points seen by a
// world camera; the UI camera (a canvas's worldCamera, or a camera that draws only the UI layer) maps 1:1.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }

        internal static bool IsUICamera(Camera cam)
        {
            if (cam == null) return true;
            foreach (Canvas c in FindObjectsOfType<Canvas>())
            {
                if (c.renderMode != RenderMode.WorldSpace && c.worldCamera == cam) return true;
            }
            return cam.cullingMask == (1 << 5);
        }

        internal static bool IsOnWorldSpaceCanvas(RectTransform rect)
        {
            Canvas root = null;
            for (Transform t = rect; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) root = c;
            }
            return root != null && root.renderMode == RenderMode.WorldSpace;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public static class RectTransformUtility
    {
        // The ray that a screen point casts into the rectangle's space.
        private static Ray ScreenRay(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (cam != null && Canvas.IsOnWorldSpaceCanvas(rect)) return cam.ScreenPointToRay(screenPoint);
            return new Ray(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 10000f), Vector3.forward);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Ray ray = ScreenRay(rect, screenPoint, cam);
            Vector3 normal = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float distance = Vector3.Dot(normal, rect.position - ray.origin) / denom;
            Vector3 hit = ray.GetPoint(distance);
            localPoint = rect.InverseTransformPoint(hit);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (Canvas.IsUICamera(cam)) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
