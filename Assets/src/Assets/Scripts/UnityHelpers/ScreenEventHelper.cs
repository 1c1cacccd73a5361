/*
 * Turns the raw screen events of ScreenEventController into callbacks for focus, click, long
 * click, double click, object drag, camera drag, rotation and zoom. Callers register handlers
 * either per GameObject or in plain lists. Each registration first calls InitializeCore, which
 * subscribes to the controller once. The handler collections live in CacheHelper under fixed
 * string keys. On every screen event the detectors run in a fixed order over the same
 * ScreenEventArgs, which carries the First, Previous and Current snapshots plus a bag of named
 * values. Detectors write flags such as NotAnObjectClick or IsCameraDragging into that bag, so
 * later events of a gesture skip or continue a detector without testing it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.UnityHelpers.Internal;
using Assets.Scripts.UnityHelpers.Internal.Behaviors;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.EventSystems;
using Event = UnityEngine.Event;
using EventType = UnityEngine.EventType;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// All members are static, so every registration and all timing state is shared across the
    /// whole program.
    /// </summary>
    public class ScreenEventHelper
    {
        #region private fields

        /// <summary>
        /// A qualifying click whose press-to-release time is above this value goes to the
        /// long-click handlers instead of the plain click handlers.
        /// </summary>
        private static TimeSpan _longClikcInterval = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// This is the longest time allowed between two releases on the same object for the second
        /// release to also fire the double-click handlers.
        /// </summary>
        private static TimeSpan _doubleClickInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Holds the release time of the last counted click. It is static, so it is shared by all
        /// objects and all gestures.
        /// </summary>
        private static DateTime _lastObjectClikedAt = DateTime.MinValue;

        #endregion

        #region public events

        /// <summary>
        /// Subscriptions pass straight to the controller without calling InitializeCore, so
        /// subscribing to these two events does not start the screen-event subscription.
        /// </summary>
        public static event Action ResolutionChanged
        {
            add { ScreenEventController.Instance.ResolutionChanged += value; }
            remove { ScreenEventController.Instance.ResolutionChanged -= value; }
        }

        public static event Action AspectRationChanged
        {
            add { ScreenEventController.Instance.AspectRationChanged += value; }
            remove { ScreenEventController.Instance.AspectRationChanged -= value; }
        }

        /// <summary>
        /// Fires once per screen event in which at least one finger is released. Adding a handler
        /// also sets up the subscription, while removing one does not.
        /// </summary>
        public static event Action ClickUp
        {
            add
            {
                InitializeCore();
                GetClickUpList()
                    .Add(value);
            }
            remove
            {
                GetClickUpList()
                    .Remove(value);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Each per-object Register method keeps one handler per GameObject, so registering again
        /// for the same object replaces the earlier handler. Dispatch walks the hit object's
        /// GetHierarchy, so a handler on one of those objects also catches hits on the others, and
        /// only the first match is invoked.
        /// </summary>
        public static void RegisterOnFocusIn(GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            InitializeCore();

            var dict = GetFocusInDictionary();
            dict[go] = handler;
        }

        public static void RegisterOnFocusOut(GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            InitializeCore();

            var dict = GetFocusOutDictionary();
            dict[go] = handler;
        }

        public static void RegisterOnObjectClick(GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            InitializeCore();

            var dict = GetObjectClickDictionary();
            dict[go] = handler;
        }

        public static void RegisterOnObjectLongClick(GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            InitializeCore();

            var dict = GetObjectLongClickDictionary();
            dict[go] = handler;
        }

        public static void RegisterOnObjectDoubleClick(GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            InitializeCore();

            var dict = GetObjectDoubleClickDictionary();
            dict[go] = handler;
        }

        public static void RegisterOnCameraDrag(GameObject go, Action<ControllerCameraDragEventArgs> handler)
        {
            InitializeCore();

            var dict = GetCameraDragDictionary();
            dict[go] = handler;
        }

        /// <summary>
        /// Rotate and zoom handlers go into lists that are not tied to an object, so adding the
        /// same delegate twice makes it run twice.
        /// </summary>
        public static void RegisterOnCameraRotate(Action<ControllerCameraRotationEventArgs> handler)
        {
            InitializeCore();

            var list = GetCameraRotateList();
            list.Add(handler);
        }

        public static void RegisterOnCameraZoom(Action<ControllerZoomEventArgs> handler)
        {
            InitializeCore();

            var list = GetCameraZoomList();
            list.Add(handler);
        }

        /// <summary>
        /// Subscribes to the screen events, so that from this point on any input is listened to.
        /// </summary>
        public static void Initialize()
        {
            InitializeCore();
        }

        #endregion

        #region general / UI

        /// <summary>
        /// Mouse simulation from touches is turned off on every call. The cache flag makes the
        /// event subscription happen once; without it each registration would add another
        /// subscription and every detector would run several times per event.
        /// </summary>
        private static void InitializeCore()
        {
            Input.simulateMouseWithTouches = false;

            if (CacheHelper.Get<bool>("ScreenEventHelper.Subscribed"))
                return;

            ScreenEventController.Instance.ScreenEvent += ScreenEventController_ScreenEvent;
            ScreenEventController.Instance.MouseZoom += ScreenEventController_MouseZoom;

            // The factory overload stores true under the flag key, so later Get<bool> calls return
            // early.
            CacheHelper.Get("ScreenEventHelper.Subscribed", () => true);
        }

        /// <summary>
        /// Order matters here. DetectObjectClick runs before DetectCameraDrag, so it sees the
        /// IsCameraDragging flag that drag calls wrote on earlier events of the same gesture.
        /// </summary>
        private static void ScreenEventController_ScreenEvent(ScreenEventArgs args)
        {
            DetectSimpleEvents(args);
            DetectFocus(args);
            DetectObjectClick(args);
            DetectCameraDrag(args);
            DetectCameraRotation(args);
            DetectZoom(args);
            DetectObjectDrag(args);
        }

        private static void DetectSimpleEvents(ScreenEventArgs args)
        {
            // Released fingers are counted only to test whether there are any, so two fingers
            // released in the same event still invoke each callback once.
            var fingers = args.Current.Fingers.Where(f => args.Current.GetPhase(f) == FingerPhase.Up);
            var count = fingers.Count();
            if (count > 0)
            {
                var list = GetClickUpList();
                foreach (var cb in list)
                {
                    cb();
                }
            }
        }

        private static void DetectFocus(ScreenEventArgs args)
        {
            // Focus changes only when args.Count is 1.
            if (args.Count != 1)
                return;
            
            var lastFocused = args.GetObject<GameObject>("ScreenEventHelper.Focused");
            // The stored Focused value is the hierarchy object that matched a handler, not the raw
            // hit object. Focus-out walks the hierarchy of that stored object and passes it as the
            // first argument.
            if (lastFocused != null)
            {
                args.AddObject("ScreenEventHelper.Focused", null);
                var lastFocusOutDictionary = GetFocusOutDictionary();
                foreach (var go in lastFocused.GetHierarchy())
                {
                    if (lastFocusOutDictionary.ContainsKey(go))
                    {
                        args.AddObject("ScreenEventHelper.Focused", go);
                        lastFocusOutDictionary[go](new ControllerScreenEventArgs(lastFocused, go));
                        break;
                    }
                }
            }

            {
                // Focus-in goes to the first object in the hit object's hierarchy that has a
                // handler. If nothing is under the first finger, the method ends and leaves
                // whatever focus-out stored.
                var itemToPutFocusOn = args.First.GetObject(args.First.FirstFingerId);
                if (itemToPutFocusOn == null)
                    return;

                var focusInDictionary = GetFocusInDictionary();
                foreach (var go in itemToPutFocusOn.GetHierarchy())
                {
                    if (focusInDictionary.ContainsKey(go))
                    {
                        args.AddObject("ScreenEventHelper.Focused", go);
                        focusInDictionary[go](new ControllerScreenEventArgs(itemToPutFocusOn, go));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Wheel zoom from the controller bypasses DetectZoom and is passed unchanged to the same
        /// zoom handlers.
        /// </summary>
        private static void ScreenEventController_MouseZoom(ControllerZoomEventArgs args)
        {
            var list = GetCameraZoomList();
            foreach (var cb in list)
            {
                cb(args);
            }
        }

        #endregion

        #region drags

        private static void DetectObjectDrag(ScreenEventArgs args)
        {
            // Once a gesture is marked as not an object drag, the rest of its events skip this
            // detector.
            if (args.HasValue("ScreenEventHelper.NotAnObjectDrag"))
                return;

            var dragObject = args.GetObject<IDraggable>("ScreenEventHelper.DragObject");
            if (dragObject == null)
            {
                // More than one finger, nothing under the starting point, or the zoom finger id
                // rules the gesture out for good.
                if (args.Current.FingerCount > 1 || ReferenceEquals(args.First.GetObject(args.Current.FirstFingerId), null) || args.Current.FirstFingerId == ScreenEventArgs.ZoomFingerId)
                {
                    args.AddInt("ScreenEventHelper.NotAnObjectDrag", 1);
                    return;
                }

                // While the finger is not in the Press phase the method returns without marking,
                // so a later event of the same gesture can still start the drag.
                if (args.Current.GetPhase(args.Current.FirstFingerId) != FingerPhase.Press)
                    return;

                var delta = args.First.GetPosition(args.First.FirstFingerId) - args.Current.GetPosition(args.Current.FirstFingerId);
                // A drag starts only after the finger moves more than 5% of the screen diagonal
                // from its start. For example, at 1920x1080 the diagonal is about 2203 px, so the
                // finger must move more than about 110 px.
                if (delta.magnitude/new Vector2(Screen.width,Screen.height).magnitude <= 0.05f)
                    return;

                // The first IDraggable found in the hierarchy of the object under the starting
                // point decides the drag. If its DragStart returns false, the loop breaks and the
                // gesture is marked as not a drag, and later objects are not tried.
                var clickObject = args.First.GetObject(args.First.FirstFingerId);
                foreach (var go in clickObject.GetHierarchy())
                {
                    dragObject = go.GetComponent<IDraggable>();
                    if (dragObject != null)
                    {
                        if (!dragObject.DragStart(new ControllerDragEventArgs(
                            args.Current.GetPosition(args.Current.FirstFingerId),
                            args.Previous.GetPosition(args.Current.FirstFingerId))))
                            break;
                        // Storing the drag object and finger id switches later events to the
                        // move/end branch below.
                        args.AddObject("ScreenEventHelper.DragObject", dragObject);
                        args.AddInt("ScreenEventHelper.DragFingerId", args.Current.FirstFingerId);
                        return;
                    }
                }

                args.AddInt("ScreenEventHelper.NotAnObjectDrag", 1);
                return;


            }
            

            {
                // Tracks the finger that started the drag. The release of that finger sends
                // DragEnd, and every other event sends DragMove.
                var dragFingerId = args.GetInt("ScreenEventHelper.DragFingerId");
                var dragEventArgs = new ControllerDragEventArgs(
                    args.Current.GetPosition(dragFingerId),
                    args.Previous.GetPosition(dragFingerId));
                if (args.Current.GetPhase(dragFingerId) == FingerPhase.Up)
                {
                    dragObject.DragEnd(dragEventArgs);
                }
                else
                {
                    dragObject.DragMove(dragEventArgs);
                }
            }
        }

        private static void DetectCameraRotation(ScreenEventArgs args)
        {
            if (args.HasValue("ScreenEventHelper.NotACameraRotation"))
                return;

            // A gesture whose first finger is ClickFingerId is never a rotation.
            if (args.Current.FirstFingerId == ScreenEventArgs.ClickFingerId)
            {
                args.AddInt("ScreenEventHelper.NotACameraRotation", 1);
                return;
            }

            if (args.Count == 1)
                return;

            ControllerCameraRotationEventArgs eventArgs = null;
            // With the zoom finger id, rotation uses vectors from that finger's starting position
            // to its previous and current positions. Both must be at least 5% of the diagonal long
            // (about 110 px at 1920x1080) and must differ, so small moves near the start give no
            // rotation.
            if (args.Current.FirstFingerId == ScreenEventArgs.ZoomFingerId)
            {
                var initialPos = args.Previous.GetPosition(ScreenEventArgs.ZoomFingerId) - args.First.GetPosition(ScreenEventArgs.ZoomFingerId);
                var finalPos = args.Current.GetPosition(ScreenEventArgs.ZoomFingerId) - args.First.GetPosition(ScreenEventArgs.ZoomFingerId);
                var minMove = new Vector2(Screen.width, Screen.height).magnitude*0.05;
                if (initialPos == finalPos || 
                    initialPos.magnitude < minMove ||
                    finalPos.magnitude < minMove)
                    return;

                eventArgs = new ControllerCameraRotationEventArgs(initialPos, finalPos);
            }
            else
            {
                // Needs two fingers in either the current or the previous snapshot.
                if (args.Current.FingerCount != 2 && args.Previous.FingerCount != 2)
                    return;

                //find two of the fingers from the current, and see if the previous event has them
                var f1 = int.MinValue;
                var f2 = int.MinValue;
                // f1 ends as the first finger enumerated and f2 as the last, so with three fingers
                // the middle one is ignored. With one finger, f2 stays int.MinValue.
                foreach (var finger in args.Current.Fingers)
                {
                    if (f1 == int.MinValue)
                    {
                        f1 = finger;
                    }
                    else
                    {
                        f2 = finger;
                    }
                }

                if (!args.Previous.HasFinger(f1) || !args.Previous.HasFinger(f2))
                    return;

                // Rotation compares the f1-to-f2 vector before and after the move; identical
                // vectors mean no callbacks.
                var initialPos = args.Previous.GetPosition(f2) - args.Previous.GetPosition(f1);
                var finalPos = args.Current.GetPosition(f2) - args.Current.GetPosition(f1);
                if (initialPos == finalPos)
                    return;

                eventArgs = new ControllerCameraRotationEventArgs(initialPos, finalPos);
            }
            var list = GetCameraRotateList();
            foreach (var cb in list)
            {
                cb(eventArgs);
            }
        }

        private static void DetectCameraDrag(ScreenEventArgs args)
        {
            if (args.HasValue("ScreenEventHelper.NotACameraDrag"))
                return;

            // Uses the same exclusions as object drag: more than one finger, no object under the
            // start, or the zoom finger id.
            if (args.Current.FingerCount > 1 || ReferenceEquals(args.First.GetObject(args.Current.FirstFingerId),null) || args.Current.FirstFingerId == ScreenEventArgs.ZoomFingerId)
            {
                args.AddInt("ScreenEventHelper.NotACameraDrag", 1);
                return;
            }

            if (args.Count == 1)
            {
                // The camera position at the start of the gesture is saved for every later
                // ControllerCameraDragEventArgs of this gesture.
                args.AddVector3("ScreenEventHelper.CameraDrag.CameraPositionInitial",Camera.main.transform.position);
                return;
            }
            var delta = args.First.GetPosition(args.First.FirstFingerId) - args.Current.GetPosition(args.Current.FirstFingerId);
            // The 5% diagonal threshold only gates the start of a camera drag. Once
            // IsCameraDragging is set, every event is forwarded, including moves back near the
            // start point.
            if (!args.HasValue("ScreenEventHelper.IsCameraDragging"))
            {
                if (delta.magnitude / new Vector2(Screen.width, Screen.height).magnitude <= 0.05f)
                    return;
            }

            var go = args.First.GetObject(args.First.FirstFingerId);
            var cameraDragDcitonary = GetCameraDragDictionary();
            // The first hierarchy object with a camera-drag handler receives the saved camera
            // position, the current position and the starting position. There is no phase check,
            // so the release event is forwarded too.
            foreach (var hierarchyGO in go.GetHierarchy())
            {
                if (cameraDragDcitonary.ContainsKey(hierarchyGO))
                {
                    var eventArgs = new ControllerCameraDragEventArgs(args.GetVector3("ScreenEventHelper.CameraDrag.CameraPositionInitial"), args.Current.GetPosition(args.Current.FirstFingerId), args.First.GetPosition(args.First.FirstFingerId));
                    cameraDragDcitonary[hierarchyGO](eventArgs);

                    if(!IsCameraDragging(args))
                        args.AddInt("ScreenEventHelper.IsCameraDragging", 1);

                    return; //the finger is still down, this event only needs to be converted here.
                }
            }

            // If no object in the hierarchy has a handler, the gesture is marked as not a camera
            // drag.
            args.AddInt("ScreenEventHelper.NotACameraDrag", 1);
        }
        #endregion

        private static void DetectObjectClick(ScreenEventArgs args)
        {
            if (args.HasValue("ScreenEventHelper.NotAnObjectClick"))
                return;

            // An active camera drag also rules out the click, through the flag DetectCameraDrag
            // set on earlier events.
            if (args.Current.FingerCount > 1 || 
                ReferenceEquals(args.First.GetObject(args.Current.FirstFingerId), null) || 
                IsCameraDragging(args) || args.Current.FirstFingerId == ScreenEventArgs.ZoomFingerId)
            {
                //remember that this is not an Object Click, so that everything below is going to be excluded in the next calls.
                args.AddInt("ScreenEventHelper.NotAnObjectClick", 1);
                return;
            }

            if (args.Count == 1)
                return;

            // A click is decided only on the event where the first finger is released.
            if (args.Current.GetPhase(args.Current.FirstFingerId) != FingerPhase.Up)
                return;

            if (args.First.GetObject(args.First.FirstFingerId) != args.Current.GetObject(args.Current.FirstFingerId)) //clicked on an object, then, while finger was down, moved out of that object
                return; 

            // Travel of up to 5% of the screen diagonal still counts as a click, which is about
            // 110 px at 1920x1080.
            var maxMove = new Vector2(Screen.width, Screen.height).magnitude * 0.05;
            if ((args.First.GetPosition(args.First.FirstFingerId) - args.Current.GetPosition(args.Current.FirstFingerId)).magnitude > maxMove) //if the mouse moved "too much"
                return;

            var overObject = args.First.GetObject(args.First.FirstFingerId);
            
            // A non-interactable Button on the hit object itself suppresses all click handling,
            // including double clicks. Buttons on other hierarchy objects are not checked.
            var button = overObject.GetComponent<UnityEngine.UI.Button>();
            if (button != null && !button.IsInteractable())
                return;

            Dictionary<GameObject, Action<ControllerScreenEventArgs>> clickDictionary = null;

            // Duration runs from the first snapshot to the release. For example, a 1.2 s press
            // goes to the long-click handlers and a 0.8 s press to the click handlers; exactly
            // 1000 ms counts as a plain click.
            if (args.Current.CreatedAt - args.First.CreatedAt > _longClikcInterval)
            {
                clickDictionary = GetObjectLongClickDictionary();
            }
            else
            {
                clickDictionary = GetObjectClickDictionary();
            }

            foreach (var go in overObject.GetHierarchy())
            {
                if (clickDictionary.ContainsKey(go))
                {
                    clickDictionary[go](new ControllerScreenEventArgs(overObject, go));
                    break;
                }
            }

            var doubleClick = false;
            // This runs after the click or long-click handler has fired, so a double click fires
            // both. A release on the same object within 500 ms of the recorded time counts as a
            // double click. The recorded time is not updated on a double click, so the next check
            // still measures from the earlier release.
            if (args.GetObject<GameObject>("ScreenEventHelper.LastClicked") == overObject)
            {
                if (args.Current.CreatedAt - _lastObjectClikedAt < _doubleClickInterval)
                {
                    doubleClick = true;
                }
                else
                {
                    _lastObjectClikedAt = args.Current.CreatedAt;
                }
            }
            else
            {
                args.AddObject("ScreenEventHelper.LastClicked", overObject);
                _lastObjectClikedAt = args.Current.CreatedAt;
            }

            if (!doubleClick)
                return;


            clickDictionary = GetObjectDoubleClickDictionary();

            foreach (var go in overObject.GetHierarchy())
            {
                if (clickDictionary.ContainsKey(go))
                {
                    clickDictionary[go](new ControllerScreenEventArgs(overObject, go));
                    break;
                }
            }
        }

        #region zooms
        private static void DetectZoom(ScreenEventArgs args)
        {
            // Zoom needs exactly two fingers in both the previous and the current snapshot.
            if (args.Count == 1 || args.Previous.FingerCount != 2 || args.Current.FingerCount != 2)
                return;

            //find two of the fingers from the current, and see if the previous event has them
            var f1 = int.MinValue;
            var f2 = int.MinValue;
            // With exactly two fingers, f1 and f2 are the two current fingers, and both must also
            // exist in Previous.
            foreach (var finger in args.Current.Fingers)
            {
                if (f1 == int.MinValue)
                {
                    f1 = finger;
                }
                else
                {
                    f2 = finger;
                }
            }

            if (!args.Previous.HasFinger(f1) || !args.Previous.HasFinger(f2))
                return;

            var initialDistance = (args.Previous.GetPosition(f1) - args.Previous.GetPosition(f2)).magnitude;
            var finalDistance = (args.Current.GetPosition(f1) - args.Current.GetPosition(f2)).magnitude;
            if (initialDistance == finalDistance)
                return;

            // Zoom is the change in finger distance divided by the screen diagonal, and it is
            // positive when the fingers spread. For example, at 1920x1080, going from 400 to 510
            // px apart gives about +0.05.
            var magnitude = (finalDistance - initialDistance);
            var zoomDenominator = new Vector2(Screen.width, Screen.height).magnitude;
            var zoom = magnitude / zoomDenominator;

            var list = GetCameraZoomList();
            foreach (var cb in list)
            {
                cb(new ControllerZoomEventArgs(zoom));
            }
        }

        #endregion

        #region cache stuff

        /// <summary>
        /// Each getter creates its collection on first use under a fixed cache key and returns the
        /// stored one after that. Registration and dispatch meet only through these keys.
        /// </summary>
        private static Dictionary<GameObject, Action<ControllerScreenEventArgs>> GetObjectLongClickDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.ObjectLongClick",
                       () => new Dictionary<GameObject, Action<ControllerScreenEventArgs>>());
        }

        private static Dictionary<GameObject, Action<ControllerScreenEventArgs>> GetObjectDoubleClickDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.ObjectEoubleClick",
                       () => new Dictionary<GameObject, Action<ControllerScreenEventArgs>>());
        }

        private static Dictionary<GameObject, Action<ControllerScreenEventArgs>> GetObjectClickDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.ObjectClick",
                       () => new Dictionary<GameObject, Action<ControllerScreenEventArgs>>());
        }

        private static Dictionary<GameObject, Action<ControllerScreenEventArgs>> GetFocusInDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.FocusIn",
                   () => new Dictionary<GameObject, Action<ControllerScreenEventArgs>>());
        }

        private static Dictionary<GameObject, Action<ControllerScreenEventArgs>> GetFocusOutDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.FocusOut",
                   () => new Dictionary<GameObject, Action<ControllerScreenEventArgs>>());

        }

        private static Dictionary<GameObject, Action<ControllerCameraDragEventArgs>> GetCameraDragDictionary()
        {
            return CacheHelper.Get("ScreenEventHelper.CameraDrag",
                            () => new Dictionary<GameObject, Action<ControllerCameraDragEventArgs>>());
        }

        private static List<Action> GetClickUpList()
        {
            return CacheHelper.Get("ScreenEventHelper.ClickUpList",
                            () => new List<Action>());
        }

        private static List<Action<ControllerCameraRotationEventArgs>> GetCameraRotateList()
        {
            return CacheHelper.Get("ScreenEventHelper.CameraRotate",
                            () => new List<Action<ControllerCameraRotationEventArgs>>());
        }

        private static List<Action<ControllerZoomEventArgs>> GetCameraZoomList()
        {
            return CacheHelper.Get("ScreenEventHelper.CameraZoom",
                () => new List<Action<ControllerZoomEventArgs>>());
        }

        /// <summary>
        /// Reads the flag that DetectCameraDrag sets after the first forwarded camera drag of a
        /// gesture.
        /// </summary>
        private static bool IsCameraDragging(ScreenEventArgs args)
        {
            return args.HasValue("ScreenEventHelper.IsCameraDragging");
        }

        #endregion

    }
}
