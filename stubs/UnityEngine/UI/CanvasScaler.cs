// Stand-in for UnityEngine.UI.CanvasScaler (Unity engine), written for this project's stand-in
// engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scales its root canvas with the screen size against a reference resolution, matching the
    /// width, the height or a mix of both (the scale mode the game's canvases use).
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField]
        private Vector2 ReferenceResolution = new Vector2(800f, 600f);

        /// <summary>
        /// 0 matches the width, 1 the height, in between a mix on a logarithmic scale.
        /// </summary>
        [SerializeField]
        protected float m_MatchWidthOrHeight;

        public Vector2 referenceResolution
        {
            get => ReferenceResolution;
            set
            {
                ReferenceResolution = value;
                Handle();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected override void OnDisable()
        {
            SetScaleFactor(1f);
            base.OnDisable();
        }

        protected virtual void Update() => Handle();

        /// <summary>
        /// Sets the canvas's scale factor for the current screen.
        /// </summary>
        private void Handle()
        {
            if (ReferenceResolution.x <= 0f || ReferenceResolution.y <= 0f)
            {
                return;
            }
            float logWidth = (float)System.Math.Log(Screen.width / ReferenceResolution.x, 2.0);
            float logHeight = (float)System.Math.Log(Screen.height / ReferenceResolution.y, 2.0);
            SetScaleFactor(Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight)));
        }

        private void SetScaleFactor(float scale)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace && canvas.scaleFactor != scale)
            {
                canvas.scaleFactor = scale;
            }
        }
    }
}
