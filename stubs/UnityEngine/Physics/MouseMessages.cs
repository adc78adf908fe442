// Part of the stand-in Unity engine: the OnMouse messages that Unity sends to the scripts of the
// collider under the mouse.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Once a frame, before Update: OnMouseEnter, OnMouseOver and OnMouseExit as the main camera's
    /// ray through the mouse meets another collider; with the left button, OnMouseDown to the
    /// collider under it, OnMouseDrag while it is held, OnMouseUp (and OnMouseUpAsButton when it is
    /// let go over the same collider) once it is released.
    /// </summary>
    internal static class MouseMessages
    {
        private static GameObject Hovered;
        private static GameObject Pressed;

        internal static void Send()
        {
            var camera = Camera.main;
            var hit = camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out var info) ? info.collider.gameObject : null;
            if (hit != Hovered)
            {
                SendTo(Hovered, "OnMouseExit");
                Hovered = hit;
                SendTo(Hovered, "OnMouseEnter");
            }
            SendTo(Hovered, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                Pressed = Hovered;
                SendTo(Pressed, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0))
            {
                SendTo(Pressed, "OnMouseDrag");
            }
            else if (Pressed)
            {
                SendTo(Pressed, "OnMouseUp");
                if (Pressed == Hovered)
                {
                    SendTo(Pressed, "OnMouseUpAsButton");
                }
                Pressed = null;
            }
        }

        internal static void Reset()
        {
            Hovered = null;
            Pressed = null;
        }

        private static void SendTo(GameObject target, string message)
        {
            if (!target)
            {
                return;
            }
            foreach (var behaviour in target.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList())
            {
                Messages.Send(behaviour, message);
            }
        }
    }
}
