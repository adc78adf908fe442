// Stand-in for UnityEngine.Canvas and UnityEngine.RenderMode (Unity engine), written for this
// project's stand-in engine.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>
    /// The root of a UI tree. A root canvas that isn't in world space covers the screen: its
    /// rectangle is the screen divided by the scale factor, and its world units are screen pixels.
    /// A screen-space camera canvas is placed the same way (the stand-in draws nothing, so the
    /// camera's plane changes no answer the game asks for).
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField]
        private RenderMode RenderModeValue;

        [SerializeField]
        private int SortingOrder;

        [SerializeField]
        private bool OverrideSorting;

        [SerializeField]
        private Camera WorldCamera;

        [SerializeField]
        private float ScaleFactor = 1f;

        public RenderMode renderMode
        {
            get => RenderModeValue;
            set
            {
                RenderModeValue = value;
                PlaceOnScreen();
            }
        }

        public int sortingOrder
        {
            get => SortingOrder;
            set => SortingOrder = value;
        }

        /// <summary>
        /// Whether a nested canvas draws by its own sorting order instead of its parent's.
        /// </summary>
        public bool overrideSorting
        {
            get => OverrideSorting;
            set => OverrideSorting = value;
        }

        public Camera worldCamera
        {
            get => WorldCamera;
            set => WorldCamera = value;
        }

        public float scaleFactor
        {
            get => ScaleFactor;
            set
            {
                ScaleFactor = value;
                PlaceOnScreen();
            }
        }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;

        /// <summary>
        /// The outermost canvas above this one, or this one.
        /// </summary>
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        private void OnEnable() => PlaceOnScreen();

        /// <summary>
        /// Fits a root screen-space canvas to the screen, as Unity keeps it.
        /// </summary>
        internal void PlaceOnScreen()
        {
            if (!isRootCanvas || RenderModeValue == RenderMode.WorldSpace || !(transform is RectTransform rect))
            {
                return;
            }
            float scale = ScaleFactor > 0f ? ScaleFactor : 1f;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rect.localScale = new Vector3(scale, scale, scale);
            rect.localRotation = Quaternion.identity;
            rect.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
    }
}
