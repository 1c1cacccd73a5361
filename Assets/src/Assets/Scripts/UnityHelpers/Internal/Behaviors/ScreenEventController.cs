/*
 * Each frame, Update checks for screen size changes, raises MouseZoom for the scroll wheel, and
 * builds one ScreenEventFrame from all touches, or from the left mouse button when there are no
 * touches. Each frame is added to the current ScreenEventArgs gesture, and ScreenEvent subscribers
 * receive the gesture after every frame. A frame with no fingers ends the gesture, and so does a
 * frame in which every finger is Up. A new gesture is built from the last one, so its object
 * values carry over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers.Internal.Behaviors
{
    /// <summary>
    /// Turns touches, or the mouse, and the object a ray from the camera hits into gesture samples,
    /// one ScreenEvent a frame while a finger is down. Lives with the scene.
    /// </summary>
    public class ScreenEventController : MonoBehaviour
    {
        private ScreenEventArgs _gesture;
        private ScreenEventArgs _lastGesture;
        private int _width;
        private int _height;

        public event Action ResolutionChanged;
        public event Action AspectRationChanged;
        public event Action<ScreenEventArgs> ScreenEvent;
        public event Action<ControllerZoomEventArgs> MouseZoom;

        public static ScreenEventController Instance
        {
            get
            {
                var instance = FindObjectOfType<ScreenEventController>();
                return instance != null ? instance : new GameObject("ScreenEventController").AddComponent<ScreenEventController>();
            }
        }

        public static void Initialize()
        {
            // Makes sure the scene has its enabled controller, so input is listened to from now on.
            Instance.enabled = true;
        }

        private void Start()
        {
            _width = Screen.width;
            _height = Screen.height;
        }

        private void Update()
        {
            DetectScreenChanges();

            if (Input.mouseScrollDelta.y != 0 && MouseZoom != null)
                MouseZoom(new ControllerZoomEventArgs(Input.mouseScrollDelta.y / 10));

            var frame = new ScreenEventFrame();
            if (Input.touchCount > 0)
            {
                foreach (var touch in Input.touches)
                    AddFinger(frame, touch.fingerId, GetPhase(touch.phase), touch.position);
            }
            else if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
            {
                // If the button goes down and up within the same frame, the phase reported is
                // Down.
                var phase = Input.GetMouseButtonDown(0) ? FingerPhase.Down : Input.GetMouseButtonUp(0) ? FingerPhase.Up : FingerPhase.Press;
                AddFinger(frame, ScreenEventArgs.ClickFingerId, phase, Input.mousePosition);
            }

            if (frame.FingerCount == 0)
            {
                // Clearing the gesture here means the next press starts a new one, even if no Up
                // frame was ever sent.
                _gesture = null;
                return;
            }

            if (_gesture == null)
                _gesture = new ScreenEventArgs(_lastGesture);
            // Updated every frame, so it still points at the most recent gesture after that
            // gesture has ended.
            _lastGesture = _gesture;
            _gesture.AddFrame(frame);

            if (ScreenEvent != null)
                ScreenEvent(_gesture);

            // The gesture ends only when every finger in the frame is Up. Two touches, one Up and
            // one Press, keep the gesture alive.
            if (!new List<int>(frame.Fingers).Exists(f => frame.GetPhase(f) != FingerPhase.Up))
                _gesture = null;
        }

        private void DetectScreenChanges()
        {
            if (Screen.width == _width && Screen.height == _height)
                return;

            // Cross-multiplying compares aspect ratios without division. Going from 1920x1080 to
            // 1280x720 gives 1382400 on both sides, so only ResolutionChanged fires, while turning
            // to 1080x1920 also raises AspectRationChanged.
            var aspectChanged = Screen.width * _height != Screen.height * _width;
            _width = Screen.width;
            _height = Screen.height;
            if (ResolutionChanged != null)
                ResolutionChanged();
            if (aspectChanged && AspectRationChanged != null)
                AspectRationChanged();
        }

        private static void AddFinger(ScreenEventFrame frame, int fingerId, FingerPhase phase, Vector2 position)
        {
            RaycastHit hit;
            // Uses a 3D physics ray from Camera.main, so only objects with a Collider are
            // reported; a miss records null.
            var go = Physics.Raycast(Camera.main.ScreenPointToRay(position), out hit) ? hit.collider.gameObject : null;
            frame.AddFinger(fingerId, phase, position, go);
        }

        private static FingerPhase GetPhase(TouchPhase phase)
        {
            switch (phase)
            {
                // Began maps to Down, Ended and Canceled map to Up, and Moved and Stationary fall
                // through to Press.
                case TouchPhase.Began:
                    return FingerPhase.Down;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    return FingerPhase.Up;
                default:
                    return FingerPhase.Press;
            }
        }
    }
}
