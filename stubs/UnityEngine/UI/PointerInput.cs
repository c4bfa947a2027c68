// Stand-in for Unity's touch input module (StandaloneInputModule): the host's entry for pointer input, not a
// Unity API. Unity's input module turns touches into pointer events;
// here the host names the GameObject under its finger and this class delivers the events a touch on it brings,
// in the order Unity's touch input sends them: enter and down on press, initialize-potential-drag, begin-drag and
// drag on moves, then up, click (when released on the object that took the press), end-drag and exit on release.
// While the finger is down, Input reports it as touch 0: Began on the press, Moved, Stationary, Ended on release.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        private static PointerEventData s_Data;
        private static GameObject s_Over;

        // Screen position of an object's centre: a UI rectangle's centre (screen-space overlay), or the projection
        // of a world object by the camera that shows it (the main camera, else the topmost one that has it in view).
        public static Vector2 ScreenPositionOf(GameObject target)
        {
            if (target == null) return Vector2.zero;
            RectTransform rt = target.transform as RectTransform;
            if (rt != null) return RectTransformUtility.WorldToScreenPoint(null, rt.TransformPoint(rt.rect.center));
            Camera cam = CameraShowing(target.transform.position);
            if (cam != null) return cam.WorldToScreenPoint(target.transform.position);
            return target.transform.position;
        }

        private static Camera CameraShowing(Vector3 position)
        {
            Camera main = Camera.main, shows = null;
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                Vector3 v = cam.WorldToViewportPoint(position);
                if (!cam.isActiveAndEnabled || v.z <= 0f || v.x < 0f || v.x > 1f || v.y < 0f || v.y > 1f) continue;
                if (cam == main) return cam;
                if (shows == null || cam.depth > shows.depth) shows = cam;
            }
            return shows ?? main;
        }

        // Press, release and click on the target at its centre. Returns true when a click handler took the click.
        public static bool Click(GameObject target)
        {
            return Click(target, ScreenPositionOf(target));
        }

        public static bool Click(GameObject target, Vector2 screenPosition)
        {
            if (s_Data != null) Up();
            Down(target, screenPosition);
            return Up();
        }

        public static void Down(GameObject target)
        {
            Down(target, ScreenPositionOf(target));
        }

        public static void Down(GameObject target, Vector2 screenPosition)
        {
            if (s_Data != null) Up();
            var data = new PointerEventData(EventSystem.current);
            data.pointerId = 0;
            data.button = PointerEventData.InputButton.Left;
            data.position = screenPosition;
            data.pressPosition = screenPosition;
            data.delta = Vector2.zero;
            data.clickCount = 1;
            s_Data = data;
            s_Over = target;
            Input.SetFinger(screenPosition, Vector2.zero, TouchPhase.Began);
            RaycastGraphics(screenPosition);
            if (target == null) return;

            data.pointerEnter = target;
            foreach (GameObject go in SelfAndParents(target)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);

            GameObject press = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            data.pointerPress = press;

            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        // Moves the held pointer by delta (pressing the target first when nothing is held), starting the drag on
        // the first move.
        public static void Drag(GameObject target, Vector2 delta)
        {
            if (s_Data == null || s_Over != target) Down(target);
            PointerEventData data = s_Data;
            data.position += delta;
            data.delta = delta;
            Input.SetFinger(data.position, delta, TouchPhase.Moved);
            if (data.pointerDrag == null) return;
            if (!data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                // A drag taken by another object than the pressed one cancels the press.
                if (data.pointerPress != null && data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.pointerPress = null;
                }
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        // Releases the held pointer where it is. Returns true when a click handler took the click.
        public static bool Up()
        {
            PointerEventData data = s_Data;
            if (data == null) return false;
            GameObject over = s_Over;
            data.delta = Vector2.zero;
            Input.SetFinger(data.position, Vector2.zero, TouchPhase.Ended);
            bool clicked = false;

            if (data.pointerPress != null)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (clickHandler != null && clickHandler == data.pointerPress)
                {
                    clicked = ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
            }
            if (data.dragging && data.pointerDrag != null)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.dragging = false;
            data.pointerDrag = null;
            data.pointerPress = null;

            if (data.pointerEnter != null)
            {
                foreach (GameObject go in SelfAndParents(data.pointerEnter)) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                data.pointerEnter = null;
            }
            s_Data = null;
            s_Over = null;
            return clicked;
        }

        // The raycast pass of Unity's graphic raycaster: every raycast-target image under the point is asked
        // whether the point hits it (images may react to being touched there). The host has already named the
        // target, so the answers do not change it.
        private static void RaycastGraphics(Vector2 screenPosition)
        {
            foreach (UnityEngine.UI.Image image in Object.FindObjectsOfType<UnityEngine.UI.Image>())
            {
                if (!image.isActiveAndEnabled || !image.raycastTarget || image.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(image.rectTransform, screenPosition, null)) continue;
                try { image.IsRaycastLocationValid(screenPosition, null); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        private static List<GameObject> SelfAndParents(GameObject go)
        {
            var list = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }
    }
}
