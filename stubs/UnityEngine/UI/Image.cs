// Stand-in for UnityEngine.UI.Image (Unity engine), written for this project's stand-in engine.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a sprite, whole or filled in part.
    /// </summary>
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite Sprite;

        [SerializeField]
        private float FillAmount = 1f;

        [SerializeField]
        private int FillOrigin;

        public Sprite sprite
        {
            get => Sprite;
            set
            {
                if (Sprite == value)
                {
                    return;
                }
                Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// How much of a filled image shows, from 0 to 1.
        /// </summary>
        public float fillAmount
        {
            get => FillAmount;
            set => FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>
        /// The side or corner the fill starts from.
        /// </summary>
        public int fillOrigin
        {
            get => FillOrigin;
            set => FillOrigin = value;
        }
    }
}
