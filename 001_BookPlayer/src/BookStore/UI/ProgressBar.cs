/*
 * Image subclass that builds its mesh as a 3×3 nine-slice grid from the sprite's outer and inner
 * UVs, padding and borders. It does not read the Image type or fill settings. Each axis has four
 * breakpoints: outer padded edge, near border, far border and far padded edge. Every cell pairs
 * neighbouring breakpoints in x and y. Borders larger than the rect are first scaled down by
 * GetAdjustedBorders. Each vertex also carries a second UV derived from its position and the rect
 * height.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Sprites;

namespace BookStore.UI
{
    public class ProgressBar : Image
    {
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            Vector2[] uvs = new Vector2[4];

            Vector4 uvOuter;
            Vector4 uvInner;
            Vector4 padding;
            Vector4 border;

            if (overrideSprite != null)
            {
                uvOuter = DataUtility.GetOuterUV(overrideSprite);
                uvInner = DataUtility.GetInnerUV(overrideSprite);
                padding = DataUtility.GetPadding(overrideSprite);
                border = overrideSprite.border;
            }
            else
            {
                // Without a sprite, breakpoints 0 and 1 both sit at the rect origin and 2 and 3 at
                // its far corner, so only the centre quad has area, with all UVs zero.
                uvOuter = Vector4.zero;
                uvInner = Vector4.zero;
                padding = Vector4.zero;
                border = Vector4.zero;
            }

            Rect rect = GetPixelAdjustedRect();
            // Sprite borders and padding are in sprite pixels; dividing by pixelsPerUnit converts
            // them to the rect's units.
            border = GetAdjustedBorders(border / pixelsPerUnit, rect);
            padding = padding / pixelsPerUnit;

            //Vertices.
            Vector2[] vertices = new Vector2[4];
            // Index 1 is measured from the rect origin, not from the padding; x and y of the
            // breakpoints are combined independently per cell.
            vertices[0] = new Vector2(padding.x, padding.y);
            vertices[3] = new Vector2(rect.width - padding.z, rect.height - padding.w);

            vertices[1].x = border.x;
            vertices[1].y = border.y;

            vertices[2].x = rect.width - border.z;
            vertices[2].y = rect.height - border.w;

            // Moves from rect-relative to the graphic's local space; with a centred pivot rect.x
            // is -width/2.
            for (int j = 0; j < 4; ++j)
            {
                vertices[j].x += rect.x;
                vertices[j].y += rect.y;
            }

            //UVs.
            uvs[0] = new Vector2(uvOuter.x, uvOuter.y);
            uvs[1] = new Vector2(uvInner.x, uvInner.y);
            uvs[2] = new Vector2(uvInner.z, uvInner.w);
            uvs[3] = new Vector2(uvOuter.z, uvOuter.w);

            toFill.Clear();

            var height = rect.height;
            for (int i = 0; i < 3; ++i)
            {
                int x0 = i;
                int x1 = x0 + 1;

                for (int j = 0; j < 3; ++j)
                {
                    int y0 = j;
                    int y1 = y0 + 1;

                    // Cell (i, j) spans breakpoints i to i+1 in x and j to j+1 in y with matching
                    // UVs; (1, 1) is the stretched centre. All 9 cells are added even at zero
                    // width, giving 36 vertices and 18 triangles.
                    AddQuad(toFill,
                    new Vector2(vertices[x0].x, vertices[y0].y),
                    new Vector2(vertices[x1].x, vertices[y1].y),
                    color,
                    new Vector2(uvs[x0].x, uvs[y0].y),
                    new Vector2(uvs[x1].x, uvs[y1].y),
                    height);
                }
            }
        }

        /// <summary>
        /// Shrinks both borders of an axis by one ratio when together they exceed the rect: 60 and
        /// 40 on a 50-wide rect become 30 and 20. The non-zero check avoids dividing by zero.
        /// </summary>
        private Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
        {
            for (int axis = 0; axis <= 1; axis++)
            {
                float combinedBorders = border[axis] + border[axis + 2];
                if (rect.size[axis] < combinedBorders && combinedBorders != 0)
                {
                    float borderScaleRatio = rect.size[axis] / combinedBorders;
                    border[axis] *= borderScaleRatio;
                    border[axis + 2] *= borderScaleRatio;
                }
            }
            return border;
        }

        static void AddQuad (VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax, float height)
        {
            int startIndex = vertexHelper.currentVertCount;

            // Second UV is (x, y + height/2) / height: with height 100, (-50, -50) gives (-0.5, 0)
            // and (50, 50) gives (0.5, 1).
            vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0), color, new Vector2(uvMin.x, uvMin.y), new Vector2(posMin.x, posMin.y + height / 2) / height, Vector3.zero, Vector4.zero);
            vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0), color, new Vector2(uvMin.x, uvMax.y), new Vector2(posMin.x, posMax.y + height / 2) / height, Vector3.zero, Vector4.zero);
            vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0), color, new Vector2(uvMax.x, uvMax.y), new Vector2(posMax.x, posMax.y + height / 2) / height, Vector3.zero, Vector4.zero);
            vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0), color, new Vector2(uvMax.x, uvMin.y), new Vector2(posMax.x, posMin.y + height / 2) / height, Vector3.zero, Vector4.zero);

            // Two triangles over the corners added bottom-left, top-left, top-right, bottom-right.
            vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }
    }
}
