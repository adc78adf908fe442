// Stand-in for UnityEngine.RectTransformUtility (Unity engine), written for this project's stand-in
// engine.
namespace UnityEngine
{
    /// <summary>
    /// Conversions between screen points and UI rectangles. Under a screen-space canvas world units
    /// are screen pixels, so the camera is only needed for world-space canvases.
    /// </summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rectangle's local space; false if the camera's ray misses the
        /// rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var canvas = RootCanvas(rect);
            Vector3 world;
            if (canvas != null && canvas.renderMode == RenderMode.WorldSpace && cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var normal = rect.rotation * Vector3.back;
                float facing = Vector3.Dot(ray.direction, normal);
                if (Mathf.Approximately(facing, 0f))
                {
                    return false;
                }
                float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
                if (distance < 0f)
                {
                    return false;
                }
                world = ray.GetPoint(distance);
            }
            else
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            }
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        /// <summary>
        /// The four corners of the rectangle on the screen, in the order of GetWorldCorners.
        /// </summary>
        internal static Vector2[] ScreenCorners(RectTransform rect, Canvas canvas)
        {
            var world = new Vector3[4];
            rect.GetWorldCorners(world);
            var screen = new Vector2[4];
            var camera = canvas != null && canvas.renderMode == RenderMode.WorldSpace ? (canvas.worldCamera != null ? canvas.worldCamera : Camera.main) : null;
            for (int i = 0; i < 4; i++)
            {
                var point = camera != null ? camera.WorldToScreenPoint(world[i]) : world[i];
                screen[i] = new Vector2(point.x, point.y);
            }
            return screen;
        }

        /// <summary>
        /// Where on the screen the middle of an object's rectangle is; the mouse position for an
        /// object without one.
        /// </summary>
        internal static Vector2 ScreenCenter(GameObject target)
        {
            if (!(target.transform is RectTransform rect))
            {
                return Input.mousePosition;
            }
            var corners = ScreenCorners(rect, RootCanvas(rect));
            return (corners[0] + corners[2]) * 0.5f;
        }

        /// <summary>
        /// The root canvas above the rectangle, fitted to the screen.
        /// </summary>
        internal static Canvas RootCanvas(Transform transform)
        {
            var canvas = transform.GetComponentInParent<Canvas>(true);
            if (canvas == null)
            {
                return null;
            }
            canvas = canvas.rootCanvas;
            canvas.PlaceOnScreen();
            return canvas;
        }
    }
}
