/*
 * Adds outline data to an Image's mesh for a dedicated outline material. ModifyMesh runs whenever
 * the Image rebuilds its vertices and writes the colour, thickness and sprite atlas rect into
 * spare vertex channels. The enable and disable calls swap between the outline and default
 * materials and mark the vertices dirty, so the mesh is rebuilt with or without that data.
 */
namespace PC.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class PCUIImageOutline : BaseMeshEffect
    {
        [SerializeField]
        private Image Image;

        [SerializeField]
        public Color OutlineColor = Color.black;

        [SerializeField]
        public float OutlineThickness = 1f;

        [SerializeField]
        private Material OutlineMaterial;

        [SerializeField]
        private Material DefaultMaterial;

        [SerializeField]
        private bool DontShrinkGraphic;

        /// <summary>
        /// Starts false, so outline data is written from the first rebuild until DisableOutline is
        /// called.
        /// </summary>
        private bool _OutlineDisabled;

        public void SwitchOutlineState(bool state)
        {
            if (state)
            {
                EnableOutline();
            }
            else
            {
                DisableOutline();
            }
        }

        /// <summary>
        /// ModifyMesh reads OutlineColor and OutlineThickness only during a rebuild, so changing
        /// either field has no visible effect until this is called.
        /// </summary>
        public void ForceRefresh()
        {
            Image.SetVerticesDirty();
        }

        public void DisableOutline()
        {
            _OutlineDisabled = true;
            Image.material = DefaultMaterial;
            Image.SetVerticesDirty();
        }

        public void EnableOutline()
        {
            _OutlineDisabled = false;
            Image.material = OutlineMaterial;
            Image.SetVerticesDirty();
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (_OutlineDisabled)
            {
                return;
            }

            var tempSprite = Image.sprite;
            // Packs the sprite's texture rect in texture pixels as (x, y, width, height), so the
            // shader can find the sprite's area inside an atlas.
            var tempAtlasPosition = new Vector4(tempSprite.textureRect.position.x, tempSprite.textureRect.position.y, tempSprite.textureRect.size.x, tempSprite.textureRect.size.y);

            var tempVertex = new UIVertex();
            for (var i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref tempVertex, i);

                // Passing the sprite's atlas rect to the shader
                tempVertex.uv1 = tempAtlasPosition;

                // Setting local shader color
                tempVertex.tangent = OutlineColor;

                // Setting local shader outline thickness
                tempVertex.normal = new Vector2(OutlineThickness, DontShrinkGraphic ? 1f : 0f);

                vh.SetUIVertex(tempVertex, i);
            }
        }
    }
}
