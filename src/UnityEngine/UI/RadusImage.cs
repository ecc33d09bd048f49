/*
 * Builds a one-triangle UI mesh, like a three-axis radar chart, with corners at 90°, 210° and 330°
 * around the rect's local origin, each pulled inward by its own 0–1 field. All three vertices
 * sample the sprite's UV center, so the triangle shows one texel's colour.
 */
using UnityEngine.Sprites;
using System;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Radus Image")]
    public class RadusImage : BaseImage
    {
        [Range(0, 1)]
        public float firstPercent = 1;
        [Range(0, 1)]
        public float secondePercent = 1;
        [Range(0, 1)]
        public float thirdPercent = 1;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Clearing first stops vertices from earlier rebuilds from piling up.
            vh.Clear();

            var r = this.rectTransform.rect;
            // The radius comes from the width alone, so the rect's height has no effect.
            float radus = r.width / 2f;
            // Without a sprite the UVs are zero, so the UV center is (0,0).
            var outer = overrideSprite == null ? Vector4.zero : DataUtility.GetOuterUV(this.overrideSprite);
            float uvCenterx = (outer.x + outer.z) * 0.5f;
            float uvCentery = (outer.y + outer.w) * 0.5f;

            //第一个顶点
            UIVertex vertex1 = new UIVertex();
            vertex1.color = this.color;
            vertex1.position = new Vector2(0, radus * firstPercent);
            vertex1.uv0 = new Vector2(uvCenterx, uvCentery);
            vh.AddVert(vertex1);

            //第二个顶点
            UIVertex vertex2 = new UIVertex();
            vertex2.color = this.color;
            // With radius 50 and a percent of 1, this corner is about (-43.3, -25).
            vertex2.position = new Vector2(-Mathf.Sqrt(3) / 2 * radus * secondePercent, -1 / 2f * radus * secondePercent);
            vertex2.uv0 = new Vector2(uvCenterx, uvCentery);
            vh.AddVert(vertex2);

            //第三个顶点
            UIVertex vertex3 = new UIVertex();
            vertex3.color = this.color;
            vertex3.position = new Vector2(Mathf.Sqrt(3) / 2 * radus * thirdPercent, -1 / 2f * radus * thirdPercent);
            vertex3.uv0 = new Vector2(uvCenterx, uvCentery);
            vh.AddVert(vertex3);


            // The indices count from 0 in the order the vertices were added after Clear.
            vh.AddTriangle(0, 1, 2);
        }
    }
}
