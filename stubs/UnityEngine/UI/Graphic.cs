// Stand-in for UnityEngine.UI.Graphic and UnityEngine.UI.MaskableGraphic (Unity engine), written for
// this project's stand-in engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A visible UI element: its colour, material, and whether pointer raycasts hit it. The stand-in
    /// draws nothing, so a mesh rebuild has nothing to do; a layout change is passed on.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material DefaultGraphicMaterial;

        [SerializeField]
        private Material Material;

        [SerializeField]
        private Color Color = Color.white;

        [SerializeField]
        private bool RaycastTarget = true;

        public Color color
        {
            get => Color;
            set => Color = value;
        }

        public bool raycastTarget
        {
            get => RaycastTarget;
            set => RaycastTarget = value;
        }

        /// <summary>
        /// The material set on the graphic, or the shared default UI material, as in Unity.
        /// </summary>
        public Material material
        {
            get
            {
                if (Material != null)
                {
                    return Material;
                }
                if (DefaultGraphicMaterial == null)
                {
                    DefaultGraphicMaterial = new Material((Shader)null) { name = "Default UI Material" };
                }
                return DefaultGraphicMaterial;
            }
            set => Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// The nearest canvas above the graphic.
        /// </summary>
        public Canvas canvas => GetComponentInParent<Canvas>(true);

        /// <summary>
        /// Asks for the mesh to be rebuilt; the stand-in has no mesh.
        /// </summary>
        public void SetVerticesDirty()
        {
        }

        public void SetLayoutDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        public void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            SetLayoutDirty();
            base.OnDisable();
        }
    }

    /// <summary>
    /// A graphic that a mask can clip.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
