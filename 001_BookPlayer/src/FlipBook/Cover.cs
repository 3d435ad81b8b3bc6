/*
 * Builds and animates a procedural book: two hinged cover boards joined by a curved spine, a block
 * of pages on each side, one page that curls as it turns, and trigger colliders for the left and
 * right pages. Awake creates the material copies, renderers, mesh filters and colliders that
 * Update writes into, and OnDestroy releases the copies and the two collider meshes. Update first
 * rebuilds the cover when progress or changed differ from last time: it rotates one board about
 * two hinge pivots and stores the rotated anchor points left0..2 and right0..2. It then bends the
 * page blocks from those anchors, curls the flipping page out of the page grids, and refreshes the
 * colliders and materials. Index buffers are built only on the first pass (firstTime,
 * pagesFirstTime), so every later pass must keep the same vertex counts and order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlipBook {
    /// <summary>
    /// Unity calls Awake before the first Update, so every renderer, mesh and collider that Update
    /// uses exists by then; public fields set between frames are read on the next Update.
    /// </summary>
    public class Cover : MonoBehaviour {
        /// <summary>
        /// Page size in local units: each page curve is PAGE_WIDTH long, split into COLUMNS steps
        /// of 3 / 20 = 0.15, and spans y from -2.25 to +2.25.
        /// </summary>
        private const float PAGE_WIDTH = 3f;
        private const float PAGE_HEIGHT = 4.5f;
        private const float THICKNESS = 0.5f;
        /// <summary>
        /// Board thickness; the boards' inset faces are pulled in by COVER_THICKNESS * COVER_SCALE
        /// = 0.0315 on each side, and the spine is COVER_THICKNESS thick.
        /// </summary>
        private const float COVER_THICKNESS = 0.03f;
        private const float COVER_SCALE = 1.05f;
        private const float COVER_ROUNDNESS = 0.01f;
        /// <summary>
        /// Spine arc centre offset: at progress ±1 the arc centre sits 0.3 from the hinge midpoint,
        /// and at 0 it sits 5 away, which makes the spine nearly flat when the book lies open.
        /// COVER_MIN_RAD is also reused below as a plain 0.3 fraction for page gaps and the flip
        /// timing.
        /// </summary>
        private const float COVER_MIN_RAD = 0.3f;
        private const float COVER_MAX_RAD = 5f;

        /// <summary>
        /// Grid of the flipping page and of the two top-page surfaces: 21 × 21 vertices each.
        /// </summary>
        private const int COLUMNS = 20;
        private const int ROWS = 20;
        /// <summary>
        /// Despite its name, ALL_ROWS is the vertex count of one whole 21 × 21 grid (441); it is
        /// the offset of the second copy of every grid.
        /// </summary>
        private const int ALL_ROWS = (COLUMNS + 1) * (ROWS + 1);

        /// <summary>
        /// Cover opening in -1..1: at 0 both boards lie flat; a positive value turns the left board
        /// and a negative value turns the right board, reaching a full 180° fold at ±1.
        /// </summary>
        [Range(-1, 1)]
        public float progress;

        /// <summary>
        /// bookProgress (clamped to 0..1) is the share of pages on the left: it moves the meeting
        /// point of the two page blocks from left1 to right1 and sets each block's thickness.
        /// pagesProgress drives the turning page, which is shown only while the value is strictly
        /// between 0 and 1.
        /// </summary>
        [Range(0, 1)]
        public float bookProgress, pagesProgress;

        /// <summary>
        /// Forces a full cover and page rebuild on the next Update; it starts true so that the
        /// first Update builds everything, and it is cleared at the end of Update.
        /// </summary>
        [System.NonSerialized]
        public bool changed = true;
        /// <summary>
        /// Degrees used to tilt the fold line at the start of a right-to-left turn; a left-to-right
        /// turn mirrors it as 180 - (flipAngle - 180), which is 150 for the default 210.
        /// </summary>
        public float flipAngle = 210;

        /// <summary>
        /// Chooses which grid is curled: right2left bends rightXY toward the left block, and
        /// left2right bends leftXY toward the right block.
        /// </summary>
        public enum FlipSide {left2right, right2left};
        public FlipSide flipSide;

        /// <summary>
        /// Awake copies every entry into the matching Instance array, so edits made per book don't
        /// touch the assets. Submesh order must match these arrays: cover 0–3 boards, 4 spine;
        /// pages 0 block edges, 1 left top page, 2 right top page; flipping page 0 back face, 1
        /// front face.
        /// </summary>
        public Material[] coverMaterials, pagesMaterials, flippingPageMaterials;
        [System.NonSerialized]
        public Material[] coverMaterialsInstance, pagesMaterialsInstance, flippingPageMaterialsInstance;
        /// <summary>
        /// coverShadow follows the turning board; shadow sits under the flipping page and is
        /// enabled only while a page is turning.
        /// </summary>
        public Transform coverShadow, shadow;
        public GameObject coverGameObject, leftPageGo, rightPageGo, pagesGo, flippingPageGo;
        Renderer pagesRenderer, flippingPageRenderer, contentsCurrentRenderer, contentsSelectedRenderer, shadowRenderer;
        Mesh mesh, pagesMesh, flippingPageMesh, contentsCurrentMesh, contentsSelectedMesh;
        [System.NonSerialized]
        public bool materialsChanged;
        [System.NonSerialized]
        public bool activateFlippingPages;
        [System.NonSerialized]
        public float flipPageAngle;
        /// <summary>
        /// Anchor points written by the cover pass and read by the page pass: index 0 is the outer
        /// edge of a page block, 1 its spine end, and 2 the point where the spine arc meets the
        /// board. They are reset flat and then rotated with the closing board.
        /// </summary>
        [System.NonSerialized]
        public Vector3 bookCenter, flipPageCornerCenter, left0, left1, left2, right0, right1, right2;

        /// <summary>
        /// Flipping-page buffers: one 21 × 21 grid followed by an identical copy for the back face.
        /// fuvs is dropped after the first pass because its UVs are uploaded only once.
        /// </summary>
        Vector3[] verts = new Vector3[(COLUMNS + 1) * (ROWS + 1) * 2];
        Vector2[] fuvs = new Vector2[(COLUMNS + 1) * (ROWS + 1) * 2];

        // Cover
        bool firstTime = true;
        /// <summary>
        /// Sentinel that cannot equal a clamped progress, so the first comparison always sees a
        /// change.
        /// </summary>
        float prevProgress = -999;
        /// <summary>
        /// Shared scratch list of index arrays: the cover's first pass fills it, the page pass
        /// clears and refills it, and it is set to null once both first passes are done.
        /// </summary>
        List<int[]> submeshes = new List<int[]>(4);
        /// <summary>
        /// 80 = 4 board layers of 8 vertices plus 6 spine rings of 8 vertices.
        /// </summary>
        Vector3[] verticesCover = new Vector3[80];
        Vector2[] uvsCover = new Vector2[80];

        // Pages
        Mesh leftPageMesh, rightPageMesh;
        MeshCollider leftPageCollider, rightPageCollider;
        bool pagesFirstTime = true;
        /// <summary>
        /// Sentinels for the page pass's change test; progress is compared through
        /// prevCoverProgress, separately from the cover's prevProgress.
        /// </summary>
        float prevBookProgress = -1;
        float prevCoverProgress = -999;
        float prevPagesProgress = -999;
        /// <summary>
        /// Shared by both collider meshes: 21 top/bottom pairs along one page curve. The loop
        /// indexes the page point arrays up to ROWS, so ROWS must not exceed COLUMNS.
        /// </summary>
        Vector3[] verticesPagesProgress = new Vector3[(ROWS + 1) * 2];
        /// <summary>
        /// 176 vertices for four page-block strips (left outer, left inner, right outer, right
        /// inner; 44 each: 21 top/bottom pairs plus 4 end-cap vertices), followed by the two
        /// 441-vertex top-page grids.
        /// </summary>
        Vector3[] vertices = new Vector3[(COLUMNS + 2) * 2 * 4 + (COLUMNS + 1) * (ROWS + 1) * 2];
        Vector2[] uvs = new Vector2[(COLUMNS + 2) * 2 * 4 + (COLUMNS + 1) * (ROWS + 1) * 2];

        /// <summary>
        /// The 21 points along the top page curve of each block, starting at the meeting point;
        /// they feed the grids, the colliders and bookCenter.
        /// </summary>
        Vector3[] leftPagePoints = new Vector3[COLUMNS + 1];
        Vector3[] rightPagePoints = new Vector3[COLUMNS + 1];

        /// <summary>
        /// Flat grids over the top page of each block. The curl pass bends one of them in place, so
        /// after it runs that array holds the turning page rather than the flat page.
        /// </summary>
        Vector3[,] leftXY = new Vector3[COLUMNS + 1, ROWS + 1];
        Vector3[,] rightXY = new Vector3[COLUMNS + 1, ROWS + 1];

        /// <summary>
        /// Recalculates the left collider mesh's bounds and sets the right collider's convex flag.
        /// </summary>
        public void UpdateLeftPageCollider() {
            leftPageMesh.RecalculateBounds();
            rightPageCollider.convex = true;
        }

        /// <summary>
        /// Recalculates the right collider mesh's bounds and sets the left collider's convex flag.
        /// </summary>
        public void UpdateRightPageCollider() {
            rightPageMesh.RecalculateBounds();
            leftPageCollider.convex = true;
        }

        /// <summary>
        /// Creates one Material per serialized entry so that renderers of this book don't share
        /// changes with other users of the asset. Then it adds renderers, filters and colliders to
        /// the referenced GameObjects.
        /// </summary>
        private void Awake() {
            coverMaterialsInstance = new Material[coverMaterials.Length];
            for (int k = 0; k < coverMaterialsInstance.Length; k++) {
                coverMaterialsInstance[k] = new Material(coverMaterials[k]);
            }
            pagesMaterialsInstance = new Material[pagesMaterials.Length];
            for (int k = 0; k < pagesMaterialsInstance.Length; k++) {
                pagesMaterialsInstance[k] = new Material(pagesMaterials[k]);
            }
            flippingPageMaterialsInstance = new Material[flippingPageMaterials.Length];
            for (int k = 0; k < flippingPageMaterialsInstance.Length; k++) {
                flippingPageMaterialsInstance[k] = new Material(flippingPageMaterials[k]);
            }

            MeshRenderer renderer = coverGameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = coverMaterialsInstance;
            // The cover shadow is enabled here and never disabled by this component.
            coverShadow.GetComponent<Renderer>().enabled = true;

            pagesRenderer = pagesGo.AddComponent<MeshRenderer>();
            pagesRenderer.sharedMaterials = pagesMaterialsInstance;
            // shadowRenderer is toggled every page update; flippingPageRenderer is toggled with
            // it.
            shadowRenderer = shadow.GetComponent<Renderer>();
            flippingPageRenderer = flippingPageGo.AddComponent<MeshRenderer>();
            flippingPageRenderer.sharedMaterials = flippingPageMaterialsInstance;
            // Changes the render queue on the shared material itself, so every renderer using that
            // material is affected.
            shadowRenderer.sharedMaterial.renderQueue = 2800;

            // Create meshes
            mesh = coverGameObject.AddComponent<MeshFilter>().mesh;
            mesh.MarkDynamic();
            pagesMesh = pagesGo.AddComponent<MeshFilter>().mesh;
            pagesMesh.MarkDynamic();
            flippingPageMesh = flippingPageGo.AddComponent<MeshFilter>().mesh;
            flippingPageMesh.MarkDynamic();
            // Collider meshes have no filter; their vertices and triangles are first filled in
            // Update, on a pass where pagesProgress is 0 or 1.
            leftPageMesh = new Mesh();
            rightPageMesh = new Mesh();

            leftPageCollider = leftPageGo.AddComponent<MeshCollider>();
            // The colliders are convex triggers; their shape is refreshed by reassigning
            // sharedMesh in Update.
            leftPageCollider.convex = true;
            leftPageCollider.isTrigger = true;
            leftPageCollider.sharedMesh = leftPageMesh;

            rightPageCollider = rightPageGo.AddComponent<MeshCollider>();
            rightPageCollider.convex = true;
            rightPageCollider.isTrigger = true;
            rightPageCollider.sharedMesh = rightPageMesh;
        }

        /// <summary>
        /// Destroys the material copies and collider meshes made in Awake and nulls the references;
        /// the null checks make it safe to run when Awake did not run or these were already
        /// cleared.
        /// </summary>
        void OnDestroy() {
            if (coverMaterialsInstance != null) {
                foreach (Material m in coverMaterialsInstance) {
                    Destroy(m);
                }
                coverMaterialsInstance = null;
            }
            if (pagesMaterialsInstance != null) {
                foreach (Material m in pagesMaterialsInstance) {
                    Destroy(m);
                }
                pagesMaterialsInstance = null;
            }
            if (flippingPageMaterialsInstance != null) {
                foreach (Material m in flippingPageMaterialsInstance) {
                    Destroy(m);
                }
                flippingPageMaterialsInstance = null;
            }
            if (leftPageMesh != null) {
                Destroy(leftPageMesh);
                leftPageMesh = null;
            }
            if (rightPageMesh != null) {
                Destroy(rightPageMesh);
                rightPageMesh = null;
            }
        }

        /// <summary>
        /// The cover pass runs only on a progress change or changed. The page pass then returns
        /// early unless progress, bookProgress, pagesProgress, changed or materialsChanged differ.
        /// The cover pass must run first because it sets the anchors the pages use.
        /// </summary>
        void Update() {
            float angle;
            Vector3 center;
            int k0;

            // Moves cover's vertices pattern to animate page
            if (prevProgress != progress || changed) {
                // Clamping keeps angle within ±π/2; each board is rotated twice by this angle, so
                // the total turn reaches 180°.
                progress = Mathf.Clamp(progress, -1, 1);
                prevProgress = progress;
                // Example: progress 0.5 gives angle π/4 with c = s ≈ 0.707, so the board turns 45°
                // about each pivot, 90° in total.
                angle = progress * Mathf.PI / 2;
                float c = Mathf.Cos(angle);
                float s = Mathf.Sin(angle);
                // s is scaled by 1.09 and clamped, so the shadow reaches its extreme a little
                // before progress ±1. At s = 1 the shadow is half as wide and moved 1.75 along x;
                // at 0 it is full width and centred.
                float shadowOffset = Mathf.Clamp(s * 1.09f, -1, 1);
                coverShadow.localScale = new Vector3(Mathf.Lerp(1f, 0.5f, Mathf.Abs(shadowOffset)), 0.73f, 1);
                coverShadow.localPosition = new Vector3(shadowOffset * 1.75f, 0, 0.02f);

                // width = 3 * 1.05 + 0.25 = 3.4 and height = 4.5 * 1.05 / 2 = 2.3625
                // (half-height). The inset face uses 3.3685 and 2.331, and its inner edge is at
                // 0.2815.
                float width = PAGE_WIDTH * COVER_SCALE + 0.25f;
                float height = PAGE_HEIGHT * COVER_SCALE / 2;
                float roundedEdge = 0.25f;
                float widthAdj = width - COVER_THICKNESS * COVER_SCALE;
                float heightAdj = height - COVER_THICKNESS * COVER_SCALE;
                float roundedEdgeShift = roundedEdge + COVER_THICKNESS * COVER_SCALE;
                // Anchors are reset flat every cover pass before rotation: x at ±3.25 for the
                // outer edges and ±0.25 at the spine, z -0.03, and z -0.015 for the spine points.
                left0 = new Vector3(-PAGE_WIDTH - 0.25f, 0, -0.03f);
                left1 = new Vector3(-0.25f, 0, -0.03f);
                left2 = new Vector3(-0.25f, 0, -COVER_THICKNESS / 2);
                right0 = new Vector3(PAGE_WIDTH + 0.25f, 0, -0.03f);
                right1 = new Vector3(0.25f, 0, -0.03f);
                right2 = new Vector3(0.25f, 0, -COVER_THICKNESS / 2);

                // Index arrays are built only once, on the first pass; later passes only move
                // vertices.
                if (firstTime) {
                    submeshes.Clear();
                }

                Vector3 middle = Vector3.zero;
                int k = 0;
                // q = -1 and q = 1 build the two faces of a board, mirrored in y so that their
                // winding is reversed. For each, 4 rim vertices sit at half thickness and 4 inset
                // vertices at depth 0 or -0.03.
                for (int q = -1; q <= 1; q += 2) {
                    float zMiddle = -COVER_THICKNESS / 2;
                    float zDepth = -(q == -1 ? 0 : COVER_THICKNESS);
                    for (int p = -1; p <= 1; p += 2) {
                        // The left board (p = -1) is shifted by -(3.4 + 0.25), so it spans x
                        // -3.4..-0.25; the right board spans 0.25..3.4.
                        float xShift = p == -1 ? -(width + roundedEdge) : 0;
                        // k0 marks this board layer's first vertex, both for rotating its 8
                        // vertices and for its indices.
                        k0 = k;

                        // Side edges
                        uvsCover[k] = new Vector2(q == -1 ? 0f : 1f, q == -1 ? 0f : 1f);
                        verticesCover[k++] = new Vector3(xShift + width, q * height, zMiddle);

                        uvsCover[k] = new Vector2(q == -1 ? 1f : 0f, q == -1 ? 0f : 1f);
                        verticesCover[k++] = new Vector3(xShift + roundedEdge, q * height, zMiddle);

                        uvsCover[k] = new Vector2(q == -1 ? 1f : 0f, q == -1 ? 1f : 0f);
                        verticesCover[k++] = new Vector3(xShift + roundedEdge, -q * height, zMiddle);

                        uvsCover[k] = new Vector2(q == -1 ? 0f : 1f, q == -1 ? 1f : 0f);
                        verticesCover[k++] = new Vector3(xShift + width, -q * height, zMiddle);

                        // Rounded edges
                        uvsCover[k] = new Vector2(q == -1 ? COVER_ROUNDNESS : 0.99f, q == -1 ? COVER_ROUNDNESS : 0.99f);
                        verticesCover[k++] = new Vector3(xShift + widthAdj, q * heightAdj, zDepth);

                        uvsCover[k] = new Vector2(q == -1 ? 0.99f : COVER_ROUNDNESS, q == -1 ? COVER_ROUNDNESS : 0.99f);
                        verticesCover[k++] = new Vector3(xShift + roundedEdgeShift, q * heightAdj, zDepth);

                        uvsCover[k] = new Vector2(q == -1 ? 0.99f : COVER_ROUNDNESS, q == -1 ? 0.99f : COVER_ROUNDNESS);
                        verticesCover[k++] = new Vector3(xShift + roundedEdgeShift, -q * heightAdj, zDepth);

                        uvsCover[k] = new Vector2(q == -1 ? COVER_ROUNDNESS : 0.99f, q == -1 ? 0.99f : COVER_ROUNDNESS);
                        verticesCover[k++] = new Vector3(xShift + widthAdj, -q * heightAdj, zDepth);

                        // Only the closing board turns: the left board when progress > 0, the
                        // right board when progress < 0, and neither at exactly 0.
                        if ((progress < 0 && p == 1) || (progress > 0 && p == -1)) {
                            // The first pivot is the opposite board's spine edge (+0.25 for the
                            // left board). The board and its hinge segment swing about it, like a
                            // spine of width 0.5.
                            Vector3 pivot = new Vector3(p * -0.5f / 2, 0, -0.03f);
                            middle = pivot;
                            // rotate around middle
                            for (int m = k0; m < k; m++) {
                                Vector3 t = verticesCover[m] - pivot;
                                verticesCover[m].x = c * t.x - s * t.z + pivot.x;
                                verticesCover[m].z = s * t.x + c * t.z + pivot.z;
                            }
                            // Anchors are rotated only for q == -1, because the q loop visits the
                            // same board twice and they must turn once.
                            if (q == -1) {
                                if (progress > 0 && p == -1) {
                                    Vector3 t = left0 - pivot;
                                    left0.x = c * t.x - s * t.z + pivot.x;
                                    left0.z = s * t.x + c * t.z + pivot.z;
                                    t = left1 - pivot;
                                    left1.x = c * t.x - s * t.z + pivot.x;
                                    left1.z = s * t.x + c * t.z + pivot.z;
                                    t = left2 - pivot;
                                    left2.x = c * t.x - s * t.z + pivot.x;
                                    left2.z = s * t.x + c * t.z + pivot.z;
                                } else if (progress < 0 && p == 1) {
                                    Vector3 t = right0 - pivot;
                                    right0.x = c * t.x - s * t.z + pivot.x;
                                    right0.z = s * t.x + c * t.z + pivot.z;
                                    t = right1 - pivot;
                                    right1.x = c * t.x - s * t.z + pivot.x;
                                    right1.z = s * t.x + c * t.z + pivot.z;
                                    t = right2 - pivot;
                                    right2.x = c * t.x - s * t.z + pivot.x;
                                    right2.z = s * t.x + c * t.z + pivot.z;
                                }
                            }

                            // The second pivot is the board's own spine edge (x = p * 0.25),
                            // carried along by the first rotation. Example at progress 1 for the
                            // left board: (-0.25, -0.03) turned 90° about (0.25, -0.03) gives
                            // (0.25, -0.53). middle becomes the midpoint of the two pivots, (0.25,
                            // -0.28).
                            Vector3 t1 = new Vector3(p * 0.5f / 2, 0, -0.03f) - pivot;
                            pivot.x = c * t1.x - s * t1.z + pivot.x;
                            pivot.z = s * t1.x + c * t1.z + pivot.z;
                            middle = (pivot + middle) / 2;
                            // rotate around new pivot
                            for (int m = k0; m < k; m++) {
                                Vector3 t = verticesCover[m] - pivot;
                                verticesCover[m].x = c * t.x - s * t.z + pivot.x;
                                verticesCover[m].z = s * t.x + c * t.z + pivot.z;
                            }
                            if (q == -1) {
                                if (progress > 0 && p == -1) {
                                    Vector3 t = left0 - pivot;
                                    left0.x = c * t.x - s * t.z + pivot.x;
                                    left0.z = s * t.x + c * t.z + pivot.z;
                                    t = left1 - pivot;
                                    left1.x = c * t.x - s * t.z + pivot.x;
                                    left1.z = s * t.x + c * t.z + pivot.z;
                                    t = left2 - pivot;
                                    left2.x = c * t.x - s * t.z + pivot.x;
                                    left2.z = s * t.x + c * t.z + pivot.z;
                                } else if (progress < 0 && p == 1) {
                                    Vector3 t = right0 - pivot;
                                    right0.x = c * t.x - s * t.z + pivot.x;
                                    right0.z = s * t.x + c * t.z + pivot.z;
                                    t = right1 - pivot;
                                    right1.x = c * t.x - s * t.z + pivot.x;
                                    right1.z = s * t.x + c * t.z + pivot.z;
                                    t = right2 - pivot;
                                    right2.x = c * t.x - s * t.z + pivot.x;
                                    right2.z = s * t.x + c * t.z + pivot.z;
                                }
                            }
                        }

                        // 10 triangles per layer: two for the inset face (4–7) and two for each of
                        // the four rim quads joining rim vertices 0–3 to the inset ring.
                        if (firstTime) {
                            int[] submesh = new int[10 * 3];
                            int n = 0;
                            submesh[n++] = k0 + 4;
                            submesh[n++] = k0 + 7;
                            submesh[n++] = k0 + 5;
                            submesh[n++] = k0 + 7;
                            submesh[n++] = k0 + 6;
                            submesh[n++] = k0 + 5;

                            submesh[n++] = k0 + 0;
                            submesh[n++] = k0 + 4;
                            submesh[n++] = k0 + 1;
                            submesh[n++] = k0 + 1;
                            submesh[n++] = k0 + 4;
                            submesh[n++] = k0 + 5;

                            submesh[n++] = k0 + 5;
                            submesh[n++] = k0 + 2;
                            submesh[n++] = k0 + 1;
                            submesh[n++] = k0 + 5;
                            submesh[n++] = k0 + 6;
                            submesh[n++] = k0 + 2;

                            submesh[n++] = k0 + 7;
                            submesh[n++] = k0 + 2;
                            submesh[n++] = k0 + 6;
                            submesh[n++] = k0 + 7;
                            submesh[n++] = k0 + 3;
                            submesh[n++] = k0 + 2;

                            submesh[n++] = k0 + 0;
                            submesh[n++] = k0 + 3;
                            submesh[n++] = k0 + 4;
                            submesh[n++] = k0 + 4;
                            submesh[n++] = k0 + 3;
                            submesh[n++] = k0 + 7;

                            submeshes.Add(submesh);
                        }
                    }
                }

                // Spine arc centre: it lies from middle in the direction angle - π/2, at a
                // distance between 0.3 and 5 set by (1 - |progress|)^2. Example at progress 0:
                // middle is zero, so the centre is (0, 0, -5) and r to left2 (-0.25, 0, -0.015) is
                // about 4.99, giving a nearly flat arc.
                center = middle + new Vector3(Mathf.Cos(angle - Mathf.PI / 2), 0, Mathf.Sin(angle - Mathf.PI / 2)) * Mathf.Lerp(COVER_MIN_RAD, COVER_MAX_RAD, Mathf.Pow(1 - Mathf.Abs(progress), 2));
                float r = Vector3.Distance(center, left2);
                float a0 = Mathf.Atan2(left2.z - center.z, left2.x - center.x);
                float a1 = Mathf.Atan2(right2.z - center.z, right2.x - center.x);
                // When the two end angles differ by more than π/2 they lie across the ±π seam of
                // Atan2, so negatives are moved up by 2π to make the arc take the short way. The
                // swap then guarantees a0 ≤ a1.
                if (Mathf.Abs(a0 - a1) > Mathf.PI / 2) {
                    if (a0 < 0) a0 += Mathf.PI * 2;
                    if (a1 < 0) a1 += Mathf.PI * 2;
                }
                if (a0 > a1) {
                    float t = a1; a1 = a0; a0 = t;
                }

                float ca = a0;
                // 5 equal steps make 6 rings of 8 vertices, filling verticesCover up to 80.
                float ca2 = (a1 - a0) / 5f;
                int m2 = 0;
                int[] smesh = null;
                if (firstTime) {
                    smesh = new int[5 * 6 * 2 * 3];
                }

                for (int j = 0; j <= 5; j++) {
                    Vector3 vr = new Vector3(Mathf.Cos(ca), 0, Mathf.Sin(ca));
                    // End rings get no offset so they meet the boards' spine points; inner rings
                    // are split by ±0.015 into an inner and an outer surface, 0.03 apart.
                    float adjust = (j == 0 || j == 5) ? 0 : COVER_THICKNESS / 2;
                    int l0 = k;
                    Vector3 v = center + vr * r + new Vector3(0, -height, 0);
                    // Ring vertices in order: two bottom edge copies with u in the 0..0.5 and
                    // 0.5..1 halves, inner bottom, inner top, two top edge copies, outer top,
                    // outer bottom. The duplicates give each half its own UV seam.
                    uvsCover[k] = new Vector2(j / 10f, 0);
                    verticesCover[k++] = v;
                    uvsCover[k] = new Vector2(j / 10f + 0.5f, 0f);
                    verticesCover[k++] = v;
                    uvsCover[k] = new Vector2(j / 10f, COVER_ROUNDNESS);
                    verticesCover[k++] = center + vr * (r - adjust) + new Vector3(0, -heightAdj, 0);
                    uvsCover[k] = new Vector2(j / 10f, 0.99f);
                    verticesCover[k++] = center + vr * (r - adjust) + new Vector3(0, heightAdj, 0);

                    v = center + vr * r + new Vector3(0, height, 0);
                    uvsCover[k] = new Vector2(j / 10f, 1f);
                    verticesCover[k++] = v;
                    uvsCover[k] = new Vector2(j / 10f + 0.5f, 1f);
                    verticesCover[k++] = v;
                    uvsCover[k] = new Vector2(j / 10f + 0.5f, 0.99f);
                    verticesCover[k++] = center + vr * (r + adjust) + new Vector3(0, heightAdj, 0);
                    uvsCover[k] = new Vector2(j / 10f + 0.5f, COVER_ROUNDNESS);
                    verticesCover[k++] = center + vr * (r + adjust) + new Vector3(0, -heightAdj, 0);

                    // 12 triangles join ring l0 to the next ring at l0 + 8: inner surface, outer
                    // surface and the top and bottom edges. That is 5 segments × 12 × 3 = 180
                    // indices.
                    if (firstTime && j != 5) {
                        smesh[m2++] = l0 + 0;
                        smesh[m2++] = l0 + 0 + 8;
                        smesh[m2++] = l0 + 0 + 2;

                        smesh[m2++] = l0 + 0 + 2;
                        smesh[m2++] = l0 + 0 + 8;
                        smesh[m2++] = l0 + 0 + 8 + 2;

                        smesh[m2++] = l0 + 0 + 2;
                        smesh[m2++] = l0 + 0 + 8 + 2;
                        smesh[m2++] = l0 + 0 + 3;

                        smesh[m2++] = l0 + 0 + 3;
                        smesh[m2++] = l0 + 0 + 8 + 2;
                        smesh[m2++] = l0 + 0 + 8 + 3;

                        smesh[m2++] = l0 + 0 + 3;
                        smesh[m2++] = l0 + 0 + 8 + 3;
                        smesh[m2++] = l0 + 0 + 4;

                        smesh[m2++] = l0 + 0 + 4;
                        smesh[m2++] = l0 + 0 + 8 + 3;
                        smesh[m2++] = l0 + 0 + 8 + 4;

                        smesh[m2++] = l0 + 1;
                        smesh[m2++] = l0 + 0 + 7;
                        smesh[m2++] = l0 + 0 + 9;

                        smesh[m2++] = l0 + 0 + 9;
                        smesh[m2++] = l0 + 0 + 7;
                        smesh[m2++] = l0 + 0 + 8 + 7;

                        smesh[m2++] = l0 + 0 + 7;
                        smesh[m2++] = l0 + 0 + 6;
                        smesh[m2++] = l0 + 0 + 8 + 7;

                        smesh[m2++] = l0 + 0 + 8 + 7;
                        smesh[m2++] = l0 + 0 + 6;
                        smesh[m2++] = l0 + 0 + 8 + 6;

                        smesh[m2++] = l0 + 0 + 8 + 6;
                        smesh[m2++] = l0 + 0 + 6;
                        smesh[m2++] = l0 + 0 + 5;

                        smesh[m2++] = l0 + 0 + 5;
                        smesh[m2++] = l0 + 0 + 8 + 5;
                        smesh[m2++] = l0 + 0 + 8 + 6;
                    }
                    ca += ca2;
                }
                if (firstTime) {
                    submeshes.Add(smesh);
                }

                // The first pass uploads UVs and submeshes; later passes only replace positions,
                // which is valid because the count stays at 80.
                if (firstTime) {
                    mesh.Clear();
                    mesh.vertices = verticesCover;
                    mesh.uv = uvsCover;
                    mesh.subMeshCount = submeshes.Count;
                    for (int i = 0; i < submeshes.Count; i++) {
                        mesh.SetTriangles(submeshes[i], i);
                    }
                    mesh.RecalculateNormals();
                } else {
                    mesh.vertices = verticesCover;
                    mesh.RecalculateNormals();
                }

                firstTime = false;
            }

            // Update inner pages
            if (progress == prevCoverProgress && prevBookProgress == bookProgress && prevPagesProgress == pagesProgress && !changed && !materialsChanged) return;
            prevPagesProgress = pagesProgress;
            prevCoverProgress = progress;
            prevBookProgress = bookProgress;

            // Keeps progress in ±1 for the angle formulas below, including when the cover pass was
            // skipped.
            progress = Mathf.Clamp(progress, -1, 1);

            // Directions of the two page blocks: at progress 0, angle0 = -π (toward -x) and angle1
            // = 0 (toward +x). At progress 1 both are 0, and at -1 both are -π, so the blocks
            // stack up on one side.
            float angle0 = progress <= 0 ? -Mathf.PI : progress * Mathf.PI - Mathf.PI;
            float angle1 = progress >= 0 ? 0 : progress * Mathf.PI;

            float ap = Mathf.Clamp01(bookProgress);
            // Start headings of the four strips, placed at fractions of the span between the block
            // directions. Example at progress 0, bookProgress 0.5: gaps = -0.9π, gape = -0.8π,
            // gape2 = -0.1π, gaps2 = -0.2π.
            float gaps = Mathf.Min(angle0 + (angle1 - angle0) * 0.1f, angle1);
            float gape = Mathf.Lerp(angle0 + (angle1 - angle0) * 0.1f, Mathf.Min(angle0 + (angle1 - angle0) * COVER_MIN_RAD, angle1), ap);

            float gape2 = Mathf.Max(angle1 - (angle1 - angle0) * 0.1f, angle0);
            float gaps2 = Mathf.Lerp(Mathf.Max(angle0, angle1 - (angle1 - angle0) * COVER_MIN_RAD), angle1 - (angle1 - angle0) * 0.1f, ap);

            Vector3 v0 = left1;
            Vector3 v1 = right1;
            // The two blocks' top pages meet here: at left1 when bookProgress is 0 and at right1
            // when it is 1.
            center = Vector3.Lerp(left1, right1, ap);
            // Maximum block thickness is 0.5 * bookAngleProgress, which is 0.25 with the book open
            // flat and 0.5 when closed. The left block takes the share ap and the right block the
            // share 1 - ap.
            float bookAngleProgress = Mathf.Lerp(0.5f, 1f, Mathf.Abs(progress));
            // Offset direction of the block's outer edge: -π/2 points toward -z, and it turns with
            // progress when that side's board is closing.
            float leftRot = progress > 0 ? progress * Mathf.PI - Mathf.PI / 2 : -Mathf.PI / 2;
            Vector3 leftEdge = left0 + new Vector3(Mathf.Cos(leftRot) * 0.5f * ap * bookAngleProgress, 0, Mathf.Sin(leftRot) * 0.5f * ap * bookAngleProgress);
            float rightRot = progress < 0 ? progress * Mathf.PI - Mathf.PI / 2 : -Mathf.PI / 2;
            Vector3 rightEdge = right0 + new Vector3(Mathf.Cos(rightRot) * 0.5f * (1-ap) * bookAngleProgress, 0, Mathf.Sin(rightRot) * 0.5f * (1-ap) * bookAngleProgress);

            if (pagesFirstTime) {
                submeshes.Clear();
            }

            int index = 0;
            k0 = index;
            angle = gaps;
            Vector3 p0 = v0;
            // Each strip steps 0.15 along its current heading and writes a top/bottom vertex pair
            // at ±2.25. The heading then moves 40% toward the target edge, so the strip curves in
            // to end near it.
            for (int k = 0; k < COLUMNS; k++) {
                Vector2 uv = new Vector2(1f - k / (float)COLUMNS, 1f);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
                p0 += new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;
                float angle2 = Mathf.Atan2(left0.z - p0.z, left0.x - p0.x);
                // Atan2 returns values up to +π, and headings here run around -π, so a result
                // above 0.1 is moved down by 2π to stay in the same branch.
                if (angle2 > 0.1f) angle2 -= Mathf.PI * 2;
                angle -= (angle - angle2) * 0.4f;
            }
            // Four vertices close the strip: the last pair, then a copy of that pair with u 0 and
            // 1 for the fore-edge cap triangles built below.
            uvs[index] = new Vector2(0, 1);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(1, 1);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);

            // Top-page strip of the left block, starting at the meeting point and bending toward
            // leftEdge; its points are stored for the grids and the collider.
            angle = gape;
            p0 = center;
            for (int k = 0; k < COLUMNS; k++) {
                leftPagePoints[k] = p0;
                Vector2 uv = new Vector2(1f - k / (float)COLUMNS, 1f - ap);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
                p0 += new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;
                float angle2 = Mathf.Atan2(leftEdge.z - p0.z, leftEdge.x - p0.x);
                if (angle2 > 0.1f) angle2 -= Mathf.PI * 2;
                angle -= (angle - angle2) * 0.4f;
            }
            leftPagePoints[COLUMNS] = p0;
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(1, 1 - ap);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);

            // Strip layout with a stride of 44: left outer 0, left inner 44, right outer 88 (k1),
            // right inner 132; the grids start at 176.
            int k1 = index;
            angle = gape2;
            p0 = v1;
            for (int k = 0; k < COLUMNS; k++) {
                Vector2 uv = new Vector2(1f - k / (float)COLUMNS, 0);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
                p0 += new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;
                float angle2 = Mathf.Atan2(right0.z - p0.z, right0.x - p0.x);
                if (angle2 > 0.1f) angle2 -= Mathf.PI * 2;
                angle -= (angle - angle2) * 0.4f;
            }
            uvs[index] = new Vector2(0, 0);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 0);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 0);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(1, 0);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);

            // Top-page strip of the right block, from the meeting point toward rightEdge.
            angle = gaps2;
            p0 = center;
            for (int k = 0; k < COLUMNS; k++) {
                rightPagePoints[k] = p0;
                Vector2 uv = new Vector2(1f - k / (float)COLUMNS, 1f - ap);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
                uvs[index] = uv;
                vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
                p0 += new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;
                float angle2 = Mathf.Atan2(rightEdge.z - p0.z, rightEdge.x - p0.x);
                if (angle2 > 0.1f) angle2 -= Mathf.PI * 2;
                angle -= (angle - angle2) * 0.4f;
            }
            rightPagePoints[COLUMNS] = p0;
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(0, 1 - ap);
            vertices[index++] = new Vector3(p0.x, PAGE_HEIGHT / 2, p0.z);
            uvs[index] = new Vector2(1, 1 - ap);
            vertices[index++] = new Vector3(p0.x, -PAGE_HEIGHT / 2, p0.z);

            // define triangles
            if (pagesFirstTime) {
                // 492 indices: 20 columns × 8 triangles joining each outer strip to its inner
                // strip along the top and bottom edges, plus 4 cap triangles.
                int[] submesh = new int[COLUMNS * 24 + 12];
                int m = 0;
                for (int k = 0; k < COLUMNS; k++) {
                    submesh[m++] = k0 + k * 2;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2;
                    submesh[m++] = k0 + k * 2 + 2;
                    submesh[m++] = k0 + k * 2 + 2;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2 + 2;
                    submesh[m++] = k0 + k * 2 + 0 + 1;
                    submesh[m++] = k0 + k * 2 + 2 + 1;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2 + 1;
                    submesh[m++] = k0 + k * 2 + 2 + 1;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2 + 2 + 1;
                    submesh[m++] = k0 + k * 2 + (COLUMNS + 2) * 2 + 1;
                    submesh[m++] = k1 + k * 2 + 0;
                    submesh[m++] = k1 + k * 2 + 2;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2;
                    submesh[m++] = k1 + k * 2 + 2;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2 + 2;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2;
                    submesh[m++] = k1 + k * 2 + 0 + 1;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2 + 1;
                    submesh[m++] = k1 + k * 2 + 2 + 1;
                    submesh[m++] = k1 + k * 2 + 2 + 1;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2 + 1;
                    submesh[m++] = k1 + k * 2 + (COLUMNS + 2) * 2 + 2 + 1;
                }
                // Fore-edge caps join the extra vertices 42 and 43 of each outer strip to their
                // counterparts 44 places on, in the inner strip.
                submesh[m++] = k0 + (COLUMNS + 1) * 2;
                submesh[m++] = k0 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2;
                submesh[m++] = k0 + (COLUMNS + 1) * 2 + 0 + 1;
                submesh[m++] = k0 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2;
                submesh[m++] = k0 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2 + 1;
                submesh[m++] = k0 + (COLUMNS + 1) * 2 + 0 + 1;
                submesh[m++] = k1 + (COLUMNS + 1) * 2;
                submesh[m++] = k1 + (COLUMNS + 1) * 2 + 0 + 1;
                submesh[m++] = k1 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2;
                submesh[m++] = k1 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2;
                submesh[m++] = k1 + (COLUMNS + 1) * 2 + 0 + 1;
                submesh[m++] = k1 + (COLUMNS + 1) * 2 + (COLUMNS + 2) * 2 + 1;
                submeshes.Add(submesh);
            }

            // Both top-page grids are written in one loop: the left grid at k2 and the right grid
            // at k2 + 441, with u mirrored between them.
            int k2 = index;
            for (int k = 0; k <= COLUMNS; k++) {
                Vector3 p2 = leftPagePoints[k];
                Vector3 p3 = rightPagePoints[k];
                for (int j = 0; j <= ROWS; j++) {
                    leftXY[k, j] = new Vector3(p2.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT * 0.5f, p2.z);
                    rightXY[k, j] = new Vector3(p3.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT * 0.5f, p3.z);

                    uvs[index] = new Vector2(1f - k / (float)COLUMNS, j / (float)ROWS);
                    uvs[index + ALL_ROWS] = new Vector2(k / (float)COLUMNS, j / (float)ROWS);
                    vertices[index] = leftXY[k, j];
                    vertices[index + ALL_ROWS] = rightXY[k, j];
                    index++;
                }
            }
            // The right grid was written through the offset, so index skips over it.
            index += ALL_ROWS;
            // The left grid is added before the right one and with opposite winding; this order
            // fixes them as pages submeshes 1 and 2.
            if (pagesFirstTime) {
                int[] submesh = new int[COLUMNS * (ROWS + 1) * 6];
                int[] submeshInactive = new int[COLUMNS * (ROWS + 1) * 6];
                int m0 = 0;
                int m1 = 0;
                for (int k = 0; k <= COLUMNS; k++) {
                    for (int j = 0; j <= ROWS; j++) {
                        if (k < COLUMNS && j < ROWS) {
                            submesh[m0++] = k2 + ALL_ROWS + k + j * (COLUMNS + 1);
                            submesh[m0++] = k2 + ALL_ROWS + (k + 1) + j * (COLUMNS + 1);
                            submesh[m0++] = k2 + ALL_ROWS + (k + 1) + (j + 1) * (COLUMNS + 1);
                            submesh[m0++] = k2 + ALL_ROWS + k + j * (COLUMNS + 1);
                            submesh[m0++] = k2 + ALL_ROWS + (k + 1) + (j + 1) * (COLUMNS + 1);
                            submesh[m0++] = k2 + ALL_ROWS + k + (j + 1) * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + k + j * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + (k + 1) + (j + 1) * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + (k + 1) + j * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + k + j * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + k + (j + 1) * (COLUMNS + 1);
                            submeshInactive[m1++] = k2 + (k + 1) + (j + 1) * (COLUMNS + 1);
                        }
                    }
                }
                submeshes.Add(submeshInactive);
                submeshes.Add(submesh);
            }

            // Calculate normals
            if (pagesFirstTime) {
                pagesMesh.Clear();
                pagesMesh.vertices = vertices;
                pagesMesh.uv = uvs;
                pagesMesh.subMeshCount = submeshes.Count;
                for (int i = 0; i < submeshes.Count; i++) {
                    pagesMesh.SetTriangles(submeshes[i], i);
                }
                pagesMesh.RecalculateNormals();
            } else {
                pagesMesh.vertices = vertices;
                pagesMesh.uv = uvs;
                pagesMesh.RecalculateNormals();
            }

            // A page is turning only when pagesProgress is strictly between 0 and 1; at either end
            // the flip mesh and its shadow are hidden and the colliders are refreshed instead.
            bool turningON = pagesProgress != 0 && pagesProgress != 1;
            shadowRenderer.enabled = turningON;
            flippingPageRenderer.enabled = turningON;

            // The flipping mesh is also built on the first page pass, so that it exists before any
            // turn starts.
            if (turningON || pagesFirstTime) {
                // Contents is enabled
                for (int k = 0; k <= COLUMNS; k++) {
                    Vector3 p2 = leftPagePoints[k];
                    Vector3 p3 = rightPagePoints[k];
                    for (int j = 0; j <= ROWS; j++) {
                        leftXY[k, j] = new Vector3(p2.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT * 0.5f, p2.z);
                        rightXY[k, j] = new Vector3(p3.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT * 0.5f, p3.z);
                    }
                }

                Vector3[,] tab;
                if (flipSide == FlipSide.right2left) {
                    // For right2left, flipRange runs from 1 at pagesProgress 0 (page flat on the
                    // right) to 0 at pagesProgress 1 (page on the left block).
                    float flipRange = 1f - Mathf.Clamp01(pagesProgress);
                    float verticalShift = -PAGE_HEIGHT / 2;

                    tab = rightXY;
                    // Lerp clamps its t, so the fold stays upright (180°) for flipRange ≤ 0.3 and
                    // tilts toward flipAngle above that. With 210 it reaches 201 at flipRange 1.
                    float finalAngle = Mathf.Lerp(180, flipAngle, flipRange - COVER_MIN_RAD);
                    float cosA = Mathf.Cos(finalAngle * Mathf.Deg2Rad);
                    float sinA = Mathf.Sin(finalAngle * Mathf.Deg2Rad);
                    Vector3 normal;
                    Vector3 P;
                    Vector3 v;
                    // A point on the fold line: it moves from x -3 to 3.5 with flipRange. At 3.5
                    // it is beyond the page, so nothing is folded at the start of the turn.
                    Vector3 l1 = new Vector3(Mathf.Lerp(-PAGE_WIDTH, PAGE_WIDTH + 0.5f, flipRange), verticalShift, -2);
                    // normal runs along the fold line in the xy plane and P is perpendicular to
                    // it. At 180°, normal is (0, -1, 0) and P is (-1, 0, 0).
                    normal = new Vector3(sinA, cosA, 0);
                    P = new Vector3(cosA, -sinA, 0);
                    v = l1 + normal;
                    float side = 1;
                    // The two points are ordered by x, and side records the swap, so dist keeps
                    // the same sign convention whichever way the line was built.
                    if (l1.x < v.x) {
                        Vector3 aux = l1;
                        l1 = v;
                        v = aux;
                        side = -1;
                    }

                    // Plane equation
                    float a = l1.y - v.y;
                    float b = v.x - l1.x;
                    float c = l1.x * v.y - v.x * l1.y;
                    // Radius of the roll, blended from the two grids' fore-edge depths: about 1
                    // plus how far each edge sits toward -z.
                    float posz = Mathf.Lerp(1 - leftXY[COLUMNS, 0].z, 1 - tab[COLUMNS, 0].z, flipRange);


                    for (int j = 0; j <= ROWS; j++) {
                        Vector3 prevDelta = Vector3.zero;
                        for (int k = 0; k <= COLUMNS; k++) {
                            // Get initial point
                            float dist = side * (a * tab[k, j].x + b * tab[k, j].y + c);
                            // Points on the near side of the fold keep their flat position.
                            if (dist < 0) continue;
                            // Arc length over radius, in degrees: a point posz·π/2 past the fold
                            // is wrapped a quarter turn round the roll.
                            float angleAux = Mathf.Rad2Deg * dist / posz;
                            // Moves the point back onto the fold line and then to the roll's axis,
                            // posz deeper; the rotation below places it on the roll. At dist 0 the
                            // rotation is -180°, which puts the point back where it started.
                            Vector3 deltaDisplacement = P * dist + tab[k, j] - new Vector3(0, 0, posz);
                            v0 = Vector3.zero;
                            if (k == 0) v0 = tab[k, j];
                            if (angleAux < 180) {
                                Quaternion q2 = Quaternion.AngleAxis(-angleAux - 180, normal);
                                tab[k, j] = deltaDisplacement + q2 * new Vector3(0, 0, -1) * (posz);
                            } else {
                                Quaternion q2 = Quaternion.AngleAxis(0, normal);
                                tab[k, j] = deltaDisplacement + q2 * new Vector3(0, 0, -1) * (posz) + (dist - Mathf.PI * posz) * P;
                            }
                            tab[k, j] += prevDelta;
                            // The spine column is pinned to its original place; the correction is
                            // carried to the rest of the row through prevDelta, so the row stays
                            // attached to the spine.
                            if (k == 0) {
                                prevDelta = v0 - tab[k, j];
                                tab[k, j] = v0;
                            }
                            // The factor flipRange * 4 clamps at 1. Over the last quarter of the
                            // turn the page eases onto leftXY, the flat left top page, and reaches
                            // it at flipRange 0.
                            tab[k, j] = Vector3.Lerp(leftXY[k, j], tab[k, j], flipRange * 4);
                        }
                    }

                    // The middle of the fore edge and its tilt in degrees (57.29578 per radian).
                    // The edge runs from the bottom row to the top row; a vertical edge gives
                    // atan2(-4.5, 0) = -90°, so the angle is 0.
                    flipPageCornerCenter = tab[COLUMNS, ROWS / 2];
                    flipPageAngle = 57.29578f * Mathf.Atan2(tab[COLUMNS, 0].y - tab[COLUMNS, ROWS].y, tab[COLUMNS, 0].x - tab[COLUMNS, ROWS].x) + 90;

                    // Horizontal extent of the turning page along the top row, from column 2 to
                    // the fore edge; it sizes and centres the shadow.
                    float minX = tab[2, ROWS / 2].x; ;
                    float maxX = tab[COLUMNS, ROWS / 2].x;
                    for (int k = 2; k <= COLUMNS; k++) {
                        if (tab[k, ROWS].x < minX) minX = tab[k, ROWS].x;
                        if (tab[k, ROWS].x > maxX) maxX = tab[k, ROWS].x;
                    }
                    // 0.75 within 0.05 of either end of the turn and 1 elsewhere, rising linearly
                    // between.
                    float yFrontFactor = Mathf.Clamp(((1f - Mathf.Abs(flipRange - 0.5f) * 2) / 0.1f), 0.75f, 1);
                    // 1 at the ends and peaks at 1.25 at mid-turn, widening the shadow while the
                    // page is up.
                    float bt = (1f - Mathf.Abs((1f - flipRange - 0.5f) * 2)) * (Mathf.Lerp(0, 0.5f, 1 - flipRange)) + 1;
                    shadow.localScale = new Vector3(0.43049997f * Mathf.Clamp01(bt * (maxX - minX) / 3) * yFrontFactor, 0.57f, 1);
                    Vector3 szp = shadow.localPosition;
                    szp.x = 0.99f * yFrontFactor * bt * (maxX + minX) / 2;
                    szp.y = Mathf.Lerp(0, -0.03f, (1f - flipRange - COVER_MIN_RAD) * 2);
                    shadow.localPosition = szp;

                } else {
                    // left2right curls the left grid: flipRange = pagesProgress, so at 0 the page
                    // lies flat on the left and at 1 it rests on the right block.
                    tab = leftXY;
                    float flipRange = Mathf.Clamp01(pagesProgress);
                    float verticalShift = -PAGE_HEIGHT / 2;

                    // Mirror of the right-to-left angle: 180° until 1 - flipRange exceeds 0.3,
                    // then up to 180 - 0.7 * (flipAngle - 180), which is 159 for 210.
                    float finalAngle = Mathf.Lerp(180, 180 - (flipAngle - 180), (1f - flipRange - COVER_MIN_RAD));
                    float cosA = Mathf.Cos(finalAngle * Mathf.Deg2Rad);
                    float sinA = Mathf.Sin(finalAngle * Mathf.Deg2Rad);
                    Vector3 normal;
                    Vector3 P;
                    Vector3 v;
                    // The fold line moves from x -3.5, outside the left page, to 3; the roll's
                    // radius blends toward the left grid's depth as the turn begins.
                    Vector3 l1 = new Vector3(Mathf.Lerp(-(PAGE_WIDTH + 0.5f), PAGE_WIDTH, flipRange), verticalShift, -2);
                    normal = new Vector3(sinA, cosA, 0);
                    P = new Vector3(cosA, -sinA, 0);
                    v = l1 + normal;
                    float side = 1;
                    if (l1.x < v.x) {
                        Vector3 aux = l1;
                        l1 = v;
                        v = aux;
                        side = -1;
                    }

                    // Plane equation
                    float a = l1.y - v.y;
                    float b = v.x - l1.x;
                    float c = l1.x * v.y - v.x * l1.y;
                    float posz = Mathf.Lerp(1 - rightXY[COLUMNS, 0].z, 1 - tab[COLUMNS, 0].z, 1 - flipRange);

                    for (int j = 0; j <= ROWS; j++) {
                        Vector3 prevDelta = Vector3.zero;
                        for (int k = 0; k <= COLUMNS; k++) {
                            // Get initial point
                            float dist = side * (a * tab[k, j].x + b * tab[k, j].y + c);
                            // Mirrored side test: only points with negative distance fold, so
                            // angleAux is negative below, the wrap limit is -180, and the flat
                            // part adds π·posz instead of subtracting it.
                            if (dist > 0) continue;
                            float angleAux = Mathf.Rad2Deg * dist / posz;
                            Vector3 deltaDisplacement = P * dist + tab[k, j] - new Vector3(0, 0, posz);
                            v0 = Vector3.zero;
                            if (k == 0) v0 = tab[k, j];
                            if (angleAux > -180) {
                                Quaternion q2 = Quaternion.AngleAxis(-angleAux - 180, normal);
                                tab[k, j] = deltaDisplacement + q2 * new Vector3(0, 0, -1) * (posz);
                            } else {
                                Quaternion q2 = Quaternion.AngleAxis(0, normal);
                                tab[k, j] = deltaDisplacement + q2 * new Vector3(0, 0, -1) * (posz) + (dist + Mathf.PI * posz) * P;
                            }
                            tab[k, j] += prevDelta;
                            if (k == 0) {
                                prevDelta = v0 - tab[k, j];
                                tab[k, j] = v0;
                            }
                            // Eases onto rightXY, the flat right top page, over the last quarter
                            // of the turn.
                            tab[k, j] = Vector3.Lerp(rightXY[k, j], tab[k, j], (1f - flipRange) * 4);
                        }
                    }

                    flipPageCornerCenter = tab[COLUMNS, ROWS / 2];
                    flipPageAngle = 57.29578f * Mathf.Atan2(tab[COLUMNS, 0].y - tab[COLUMNS, ROWS].y, tab[COLUMNS, 0].x - tab[COLUMNS, ROWS].x) + 90;

                    float minX = tab[2, ROWS / 2].x; ;
                    float maxX = tab[COLUMNS, ROWS / 2].x;
                    for (int k = 2; k <= COLUMNS; k++) {
                        if (tab[k, ROWS].x < minX) minX = tab[k, ROWS].x;
                        if (tab[k, ROWS].x > maxX) maxX = tab[k, ROWS].x;
                    }
                    float yFrontFactor = Mathf.Clamp(((1f - Mathf.Abs(flipRange - 0.5f) * 2) / 0.1f), 0.75f, 1);
                    float bt = (1f - Mathf.Abs((flipRange - 0.5f) * 2)) * (Mathf.Lerp(0, 0.5f, flipRange)) + 1;
                    shadow.localScale = new Vector3(0.43049997f * Mathf.Clamp01(bt * (maxX - minX) / 3) * yFrontFactor, 0.57f, 1);
                    Vector3 szp = shadow.localPosition;
                    szp.x = 0.99f * yFrontFactor * bt * (maxX + minX) / 2;
                    szp.y = Mathf.Lerp(0, -0.03f, (1f - flipRange - COVER_MIN_RAD) * 2);
                    shadow.localPosition = szp;
                }

                // Index arrays are allocated only on the first pass; later passes only copy tab
                // into verts.
                int[] submesh = null;
                int[] submeshInactive = null;
                if (pagesFirstTime) {
                    submesh = new int[COLUMNS * (ROWS + 1) * 6];
                    submeshInactive = new int[COLUMNS * (ROWS + 1) * 6];
                }

                int l0 = 0, l2 = 0, l3 = 0;
                for (int k = 0; k <= COLUMNS; k++) {
                    for (int j = 0; j <= ROWS; j++) {
                        // Front and back faces share positions; the back copy at +441 has mirrored
                        // u and reversed winding, and forms submesh 0.
                        verts[l0] = tab[k, j];
                        verts[l0 + ALL_ROWS] = tab[k, j];

                        if (pagesFirstTime) {
                            fuvs[l0] = new Vector2(k / (float)(COLUMNS), j / (float)(ROWS));
                            fuvs[l0 + ALL_ROWS] = new Vector2(1f - k / (float)(COLUMNS), j / (float)(ROWS));

                            if (k < COLUMNS && j < ROWS) {
                                submesh[l2++] = k + j * (COLUMNS + 1);
                                submesh[l2++] = k + 1 + j * (COLUMNS + 1);
                                submesh[l2++] = k + 1 + (j + 1) * (COLUMNS + 1);
                                submesh[l2++] = k + j * (COLUMNS + 1);
                                submesh[l2++] = k + 1 + (j + 1) * (COLUMNS + 1);
                                submesh[l2++] = k + (j + 1) * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + k + j * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + (k + 1) + (j + 1) * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + (k + 1) + j * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + k + j * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + k + (j + 1) * (COLUMNS + 1);
                                submeshInactive[l3++] = ALL_ROWS + (k + 1) + (j + 1) * (COLUMNS + 1);
                            }
                        }
                        l0++;
                    }
                }

                if (pagesFirstTime) {
                    flippingPageMesh.Clear();
                    flippingPageMesh.vertices = verts;
                    flippingPageMesh.uv = fuvs;
                    flippingPageMesh.subMeshCount = 2;
                    flippingPageMesh.SetTriangles(submeshInactive, 0);
                    flippingPageMesh.SetTriangles(submesh, 1);
                    flippingPageMesh.RecalculateNormals();
                } else {
                    flippingPageMesh.vertices = verts;
                    flippingPageMesh.RecalculateNormals();
                }
            }

            // The colliders follow the top pages only when no page is turning; while a turn is in
            // progress they keep their last shape.
            if (pagesProgress == 0 || pagesProgress == 1) {
                // Contents is disabled

                int[] tris = null;
                if (pagesFirstTime) {
                    // 20 quads × 6 indices. The same array is refilled with opposite winding for
                    // the right mesh; this is possible because the Mesh.triangles setter copies
                    // the array.
                    tris = new int[ROWS * 6];
                }
                index = 0;
                int m0 = 0;

                // left page collider
                for (int k = 0; k <= ROWS; k++) {
                    if (pagesFirstTime) {
                        if (k != ROWS) {
                            tris[m0++] = index;
                            tris[m0++] = index + 1;
                            tris[m0++] = index + 2;
                            tris[m0++] = index + 2;
                            tris[m0++] = index + 1;
                            tris[m0++] = index + 3;
                        }
                    }
                    // Vertices are set before triangles so that, on the first pass, the indices
                    // are checked against a mesh that already has 42 vertices.
                    verticesPagesProgress[index++] = leftPagePoints[k] + new Vector3(0, PAGE_HEIGHT / 2);
                    verticesPagesProgress[index++] = leftPagePoints[k] - new Vector3(0, PAGE_HEIGHT / 2);
                }

                leftPageMesh.vertices = verticesPagesProgress;
                if (pagesFirstTime) {
                    leftPageMesh.triangles = tris;
                }
                // Reassigning sharedMesh makes the MeshCollider take the new shape; it is skipped
                // once the cover is more than 60% closed.
                if (Mathf.Abs(progress) < 0.6f) {
                    // optimzation, only updates mesh if not bending book
                    leftPageCollider.sharedMesh = leftPageMesh;
                }

                // right page collider
                index = 0;
                m0 = 0;
                for (int k = 0; k <= ROWS; k++) {
                    if (pagesFirstTime) {
                        if (k != ROWS) {
                            tris[m0++] = index;
                            tris[m0++] = index + 2;
                            tris[m0++] = index + 1;
                            tris[m0++] = index + 2;
                            tris[m0++] = index + 3;
                            tris[m0++] = index + 1;
                        }
                    }
                    verticesPagesProgress[index++] = rightPagePoints[k] + new Vector3(0, PAGE_HEIGHT / 2);
                    verticesPagesProgress[index++] = rightPagePoints[k] - new Vector3(0, PAGE_HEIGHT / 2);
                }
                rightPageMesh.vertices = verticesPagesProgress;
                if (pagesFirstTime) {
                    rightPageMesh.triangles = tris;
                }
                if (Mathf.Abs(progress) < 0.6f) {
                    // optimization, just updates mesh if not bending book
                    rightPageCollider.sharedMesh = rightPageMesh;
                }
            }

            // Pushes replaced material instances to the renderers. activateFlippingPages is
            // checked only here, so it takes effect only together with materialsChanged.
            if (materialsChanged) {
                flippingPageRenderer.sharedMaterials = flippingPageMaterialsInstance;
                pagesRenderer.sharedMaterials = pagesMaterialsInstance;
                materialsChanged = false;

                if (activateFlippingPages) {
                    flippingPageGo.SetActive(true);
                    shadow.gameObject.SetActive(true);
                    activateFlippingPages = false;
                }
            }

            // Average of the two top-page curves' end points, read as the book's centre.
            bookCenter = (leftPagePoints[COLUMNS] + leftPagePoints[0] + rightPagePoints[0] + rightPagePoints[COLUMNS]) / 4;

            // The first-pass scratch data is released, so the first-pass branches must not run
            // again; neither flag is set back to true anywhere in this class.
            if (pagesFirstTime) {
                pagesFirstTime = false;
                submeshes = null;
                fuvs = null;
            }
            // Cleared only after both passes, so a single changed request rebuilds the cover and
            // the pages together.
            changed = false;
        }

    }
}
