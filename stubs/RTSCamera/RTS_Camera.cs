// Stand-in for the RTS camera package's RTS_Camera (a strategy-game camera), written for this project's
// stand-in engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// The strategy camera. It sits behind a pivot (TargetTransform) at the zoom distance and looks at
    /// it; the pivot moves over the ground and turns about the vertical axis. Each Update reads the
    /// frame's input, then eases the pivot toward the followed target or the panned spot and the
    /// camera toward the target zoom, on unscaled time.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class RTS_Camera : MonoBehaviour
    {
        private const float ArrivalDistance = 0.01f;

        private static readonly HashSet<GameObject> ActivityLockers = new HashSet<GameObject>();

        public static RTS_Camera Instance { get; private set; }

        #region Settings

        public float minZoom = 10f;
        public float maxZoom = 80f;

        /// <summary>
        /// How fast the distance eases toward the target zoom, per second.
        /// </summary>
        public float zoomDampening = 5f;

        public bool useKeyboardInput = true;
        public bool useScreenEdgeInput = true;
        public bool useScrollwheelZooming = true;
        public bool useKeyboardZooming = true;
        public bool useKeyboardRotation = true;
        public bool useMouseRotation = true;
        public bool usePanning = true;

        [SerializeField] private float Pitch = 50f;
        [SerializeField] private float MovementSpeed = 40f;
        [SerializeField] private float ScreenEdgeBorder = 25f;
        [SerializeField] private float PanningSpeed = 0.1f;
        [SerializeField] private float MouseRotationSpeed = 0.3f;
        [SerializeField] private float ScrollWheelZoomStep = 5f;
        [SerializeField] private float FollowingSpeed = 5f;
        [SerializeField] private float AnimationRotationAngle = 45f;

        #endregion

        #region State

        /// <summary>
        /// Raised by SetTarget with its lockInput value.
        /// </summary>
        public event Action<bool> EventNewTarget;

        public event Action ScreenResolutionChanged;

        public Camera GetThisCamera { get; private set; }

        /// <summary>
        /// The pivot that the camera looks at, created on Awake as the camera's parent.
        /// </summary>
        public Transform TargetTransform { get; private set; }

        public Transform targetFollow { get; private set; }

        /// <summary>
        /// Objects that block zooming with the scroll wheel while they are in the set.
        /// </summary>
        public HashSet<GameObject> ZoomLockedSources { get; } = new HashSet<GameObject>();

        /// <summary>
        /// Blocks the player's moving, turning and zooming.
        /// </summary>
        public bool LockCameraControll { get; set; }

        public bool ControlLockZoom { get; set; }

        public bool LockMouseRightEdgeCameraMove { get; set; }

        public bool IsGraphicSettingsView { get; set; }

        public bool CanUpdateLimits { get; set; }

        /// <summary>
        /// Whether the camera moved or turned in its last Update.
        /// </summary>
        public bool WasSomeMovements { get; private set; }

        public bool IsDuringMouseMove { get; private set; }

        public bool IsDuringMouseRotation { get; private set; }

        public Vector3 LastPosition { get; private set; }

        public Vector3 LastLocalPosition { get; private set; }

        public Vector3 LastForward { get; private set; }

        public Quaternion LastRotation { get; private set; }

        public Vector3 LastCursorGroundPos { get; private set; }

        public float ScrollWheel => Input.mouseScrollDelta.y;

        /// <summary>
        /// The cursor position kept inside the screen.
        /// </summary>
        public Vector3 ConfinedMousePosition =>
            new Vector3(Mathf.Clamp(Input.mousePosition.x, 0f, Screen.width), Mathf.Clamp(Input.mousePosition.y, 0f, Screen.height), 0f);

        private Vector3 DesiredPosition;
        private float Yaw;
        private float DesiredYaw;
        private float Zoom;
        private float TargetZoom;
        private float PreviousZoom;
        private bool FollowInputLock;
        private bool TargetCanBeOverwritten = true;
        private bool ZoomInputLock;
        private Vector3 LastMousePosition;
        private int LastScreenWidth;
        private int LastScreenHeight;

        #endregion

        private static bool IsActivityLocked
        {
            get
            {
                ActivityLockers.RemoveWhere(locker => !locker);
                return ActivityLockers.Count > 0;
            }
        }

        /// <summary>
        /// While any object holds a lock, the main camera neither renders nor moves.
        /// </summary>
        public static void LockMainCameraActivityByObject(GameObject locker)
        {
            ActivityLockers.Add(locker);
            RefreshActivity();
        }

        public static void UnlockMainCameraActivityByObject(GameObject locker)
        {
            ActivityLockers.Remove(locker);
            RefreshActivity();
        }

        private static void RefreshActivity()
        {
            if (Instance)
            {
                Instance.GetThisCamera.enabled = !IsActivityLocked;
            }
        }

        private void Awake()
        {
            Instance = this;
            GetThisCamera = GetComponent<Camera>();
            TargetTransform = new GameObject("CameraTarget").transform;
            TargetTransform.SetParent(transform.parent, false);
            TargetTransform.position = transform.position;
            TargetTransform.rotation = Quaternion.Euler(Pitch, transform.eulerAngles.y, 0f);
            transform.SetParent(TargetTransform, false);
            transform.localPosition = new Vector3(0f, 0f, -(minZoom + maxZoom) * 0.5f);
            LastScreenWidth = Screen.width;
            LastScreenHeight = Screen.height;
            LastMousePosition = Input.mousePosition;
            Setup();
            RefreshActivity();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Takes the pivot's placement and the camera's distance as they are now (after a load, for
        /// example) as the resting state, and drops the target.
        /// </summary>
        public void Setup()
        {
            ResetTarget(true);
            var euler = TargetTransform.eulerAngles;
            Pitch = euler.x;
            Yaw = DesiredYaw = euler.y;
            Zoom = TargetZoom = PreviousZoom = Mathf.Clamp(-transform.localPosition.z, minZoom, maxZoom);
            Apply();
            RecordState();
        }

        /// <summary>
        /// Makes the camera follow target. With lockInput the player's input can't move the camera
        /// until it has reached the target; a target set with canBeOverwrite false is kept until
        /// then too. With instantJumpWithoutAnim the pivot jumps onto the target.
        /// </summary>
        public void SetTarget(Transform target, bool lockInput = false, bool canBeOverwrite = true, bool instantJumpWithoutAnim = false)
        {
            if (targetFollow && !TargetCanBeOverwritten && targetFollow != target)
            {
                return;
            }
            targetFollow = target;
            FollowInputLock = lockInput;
            TargetCanBeOverwritten = canBeOverwrite;
            EventNewTarget?.Invoke(lockInput);
            DesiredPosition = target.position;
            if (instantJumpWithoutAnim)
            {
                TargetTransform.position = DesiredPosition;
                Apply();
            }
        }

        /// <summary>
        /// Stops following. The camera glides on to where the target was, or with instant stops
        /// where it is.
        /// </summary>
        public void ResetTarget(bool instant)
        {
            targetFollow = null;
            FollowInputLock = false;
            TargetCanBeOverwritten = true;
            if (instant)
            {
                DesiredPosition = TargetTransform.position;
            }
        }

        /// <summary>
        /// Eases the camera to the zoom distance, kept between minZoom and maxZoom. With lockInput
        /// the scroll wheel can't zoom until the camera is there.
        /// </summary>
        public void SetTargetZoomPosition(float zoom, bool lockInput)
        {
            PreviousZoom = TargetZoom;
            TargetZoom = Mathf.Clamp(zoom, minZoom, maxZoom);
            ZoomInputLock = lockInput;
        }

        /// <summary>
        /// Eases back to the zoom before the last SetTargetZoomPosition.
        /// </summary>
        public void RestorePreviousZoomPosition(bool lockInput)
        {
            SetTargetZoomPosition(PreviousZoom, lockInput);
        }

        /// <summary>
        /// Turns the view by AnimationRotationAngle about the vertical axis, at the easing speed.
        /// </summary>
        public void SetAnimationRotation()
        {
            DesiredYaw = Yaw + AnimationRotationAngle;
        }

        /// <summary>
        /// Where the ray under the cursor meets the ground plane (y = 0); the last such point when
        /// the ray doesn't reach the ground.
        /// </summary>
        public Vector3 CursorGroundPos()
        {
            var ray = GetThisCamera.ScreenPointToRay(ConfinedMousePosition);
            if (ray.direction.y < -1e-5f && ray.origin.y >= 0f || ray.direction.y > 1e-5f && ray.origin.y <= 0f)
            {
                LastCursorGroundPos = ray.origin + ray.direction * (-ray.origin.y / ray.direction.y);
            }
            return LastCursorGroundPos;
        }

        private void Update()
        {
            if (Screen.width != LastScreenWidth || Screen.height != LastScreenHeight)
            {
                LastScreenWidth = Screen.width;
                LastScreenHeight = Screen.height;
                ScreenResolutionChanged?.Invoke();
            }
            if (!IsActivityLocked)
            {
                ReadInput();
                Move();
            }
            RecordState();
            CursorGroundPos();
        }

        /// <summary>
        /// Arrow keys and the screen edges pan, the middle button drags the ground, the right button
        /// turns the view and the scroll wheel zooms, each where its use flag allows it.
        /// </summary>
        private void ReadInput()
        {
            var mouse = Input.mousePosition;
            var mouseDelta = mouse - LastMousePosition;
            LastMousePosition = mouse;
            bool inputAllowed = !LockCameraControll && !(targetFollow && FollowInputLock);
            IsDuringMouseMove = inputAllowed && usePanning && Input.GetMouseButton(2);
            IsDuringMouseRotation = inputAllowed && useMouseRotation && Input.GetMouseButton(1);
            if (!inputAllowed)
            {
                return;
            }

            var move = Vector3.zero;
            if (useKeyboardInput)
            {
                move.x += (Input.GetKey(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                move.z += (Input.GetKey(KeyCode.UpArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.DownArrow) ? 1f : 0f);
            }
            bool cursorInWindow = mouse.x > 0f && mouse.y > 0f && mouse.x < Screen.width && mouse.y < Screen.height;
            if (useScreenEdgeInput && cursorInWindow && !IsDuringMouseMove && !IsDuringMouseRotation)
            {
                if (mouse.x <= ScreenEdgeBorder)
                {
                    move.x -= 1f;
                }
                else if (mouse.x >= Screen.width - ScreenEdgeBorder && !LockMouseRightEdgeCameraMove)
                {
                    move.x += 1f;
                }
                if (mouse.y <= ScreenEdgeBorder)
                {
                    move.z -= 1f;
                }
                else if (mouse.y >= Screen.height - ScreenEdgeBorder)
                {
                    move.z += 1f;
                }
            }
            var offset = move * (MovementSpeed * Time.unscaledDeltaTime);
            if (IsDuringMouseMove)
            {
                offset -= new Vector3(mouseDelta.x, 0f, mouseDelta.y) * PanningSpeed;
            }
            if (offset != Vector3.zero)
            {
                ResetTarget(true);
                DesiredPosition += Quaternion.Euler(0f, Yaw, 0f) * offset;
            }
            if (IsDuringMouseRotation)
            {
                DesiredYaw += mouseDelta.x * MouseRotationSpeed;
            }
            if (useScrollwheelZooming && !ControlLockZoom && !ZoomInputLock && ZoomLockedSources.Count == 0 && ScrollWheel != 0f)
            {
                TargetZoom = Mathf.Clamp(TargetZoom - ScrollWheel * ScrollWheelZoomStep, minZoom, maxZoom);
            }
        }

        private void Move()
        {
            if (targetFollow)
            {
                DesiredPosition = targetFollow.position;
            }
            float step = Time.unscaledDeltaTime;
            var pivot = TargetTransform;
            pivot.position = Vector3.Lerp(pivot.position, DesiredPosition, step * FollowingSpeed);
            if ((pivot.position - DesiredPosition).magnitude < ArrivalDistance)
            {
                pivot.position = DesiredPosition;
                FollowInputLock = false;
                TargetCanBeOverwritten = true;
            }
            Yaw = Mathf.LerpAngle(Yaw, DesiredYaw, step * FollowingSpeed);
            Zoom = Mathf.Lerp(Zoom, TargetZoom, step * zoomDampening);
            if (Mathf.Abs(Zoom - TargetZoom) < ArrivalDistance)
            {
                Zoom = TargetZoom;
                ZoomInputLock = false;
            }
            Apply();
        }

        private void Apply()
        {
            TargetTransform.rotation = Quaternion.Euler(Pitch, Yaw, 0f);
            transform.localPosition = new Vector3(0f, 0f, -Zoom);
            transform.localRotation = Quaternion.identity;
        }

        private void RecordState()
        {
            WasSomeMovements = transform.position != LastPosition || transform.rotation != LastRotation;
            transform.hasChanged = WasSomeMovements;
            LastPosition = transform.position;
            LastLocalPosition = transform.localPosition;
            LastRotation = transform.rotation;
            LastForward = transform.forward;
        }
    }
}
