/*
 * Builds and manages one rendered mesh for a scene node, from a data table, a quad size, or a copy
 * of another component, and controls its visibility, opacity, sort order, masking and clickable
 * collider. Initialize fills the colour and sort fields, then CreateMesh builds geometry and
 * materials, and CreateRenderer attaches the renderer and filter. Visibility has three inputs:
 * UpdateVisibility, the Visible property and the collider reference count. The renderer and
 * collider are enabled only when all three allow it. AddEvent and RemoveEvent move that reference
 * count, which creates the collider lazily the first time it is needed. Per-instance material
 * clones are made only when masking needs them, and Reset or OnDestroy destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookPlayer.Components
{
    public class MeshComponent : BaseComponent, IPhysicsRaycastable, IRenderOrder
    {
        /// <summary>
        /// Stays null when CreateRenderer finds no materials or no mesh, so every use is
        /// null-checked.
        /// </summary>
        protected Renderer meshRenderer;
        protected Collider meshCollider;
        protected MeshFilter meshFilter;
        protected Mesh mesh;
        /// <summary>
        /// Copy of the mesh with each triangle also added in reversed winding; built only when a
        /// collider is first needed.
        /// </summary>
        protected Mesh colliderMesh;
        /// <summary>
        /// Base tint; its alpha is rewritten by UpdateVisibility, and SetSWFProperties multiplies
        /// it by a second colour.
        /// </summary>
        protected Color32 color;
        /// <summary>
        /// Shared materials from the material pool or from another component; they are never
        /// modified or destroyed here.
        /// </summary>
        protected Material[] materials;
        /// <summary>
        /// Per-instance copies of materials, created on first MaterialsClone access so keyword and
        /// mask changes stay local to this component.
        /// </summary>
        protected Material[] materialsClone;
        [NonSerialized] public int renderOrder;
        [NonSerialized] public int sortingOrder;
        [NonSerialized] public int rendererSortingOrder;
        [NonSerialized] public int shiftSortingOrder;
        [NonSerialized] public int hierarchyIndex;
        [NonSerialized] public int hieraryIndexParent;
        /// <summary>
        /// Opacity read at initialisation; Reset restores defaultOpacity to it.
        /// </summary>
        protected float initialOpacity = 1f;
        protected float defaultOpacity = 1f;
        /// <summary>
        /// Set through the Visible property; the renderer shows only when this and rendererEnabled
        /// are both true.
        /// </summary>
        protected bool internalVisible = true;
        /// <summary>
        /// Last visibility passed to UpdateVisibility, kept so the Visible setter can combine both
        /// inputs.
        /// </summary>
        protected bool rendererEnabled = true;
        /// <summary>
        /// -1 means no override, so VirtualRenderOrder falls back to hierarchyIndex.
        /// </summary>
        [NonSerialized] public int hierarchyIndexOverride = -1;
        private bool clipping;
        private bool autoFill;
        /// <summary>
        /// Number of event registrations needing hits; the collider is wanted only while this is
        /// above zero.
        /// </summary>
        private int colliderReferenceCount;
        private bool visible = true;
        
        /// <summary>
        /// Keyed by vertex count and shared by every instance, so one array per size is allocated
        /// and then reused.
        /// </summary>
        private static Dictionary<int, Color32[]> colorsCache = new Dictionary<int, Color32[]>();
        private static Dictionary<int, Vector3[]> verticesCache = new Dictionary<int, Vector3[]>();

        /// <summary>
        /// Vertices captured before the first SetSWFProperties call, so every later transform
        /// starts from the untouched geometry.
        /// </summary>
        private Vector3[] swfOriginalVertices;

        public event Action<Collider> onTriggerEnter;
        public event Action<Collider> onTriggerExit;

        public static void ClearCache()
        {
            colorsCache.Clear();
            verticesCache.Clear();
        }

        /// <summary>
        /// Returns the shared cached array for this count, filled with the colour. The same array
        /// comes back for the next call with this count and is overwritten then, so its contents
        /// hold only until that call.
        /// </summary>
        public Color32[] GetColorsArray(int count, Color32 color)
        {
            Color32[] array;

            if (!colorsCache.TryGetValue(count, out array))
            {
                array = new Color32[count];
                colorsCache[count] = array;
            }

            for (var i = 0; i < array.Length; i++)
            {
                array[i] = color;
            }

            return array;
        }

        /// <summary>
        /// Returns the shared cached array for this count without clearing it, so callers must
        /// write every element before use.
        /// </summary>
        public Vector3[] GetVerticesArray(int count)
        {
            Vector3[] array;

            if (!verticesCache.TryGetValue(count, out array))
            {
                array = new Vector3[count];
                verticesCache[count] = array;
            }

            return array;
        }

        public float DefaultOpacity
        {
            get { return defaultOpacity; }
            set { defaultOpacity = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// Adds up local z offsets from this transform to the root. Parent rotation and scale are
        /// ignored.
        /// </summary>
        private float GetZ(Transform t)
        {
            if (t.parent != null)
            {
                return t.localPosition.z + GetZ(t.parent);
            }

            return t.localPosition.z;
        }

        /// <summary>
        /// Each render order gets a band of one million, and depth places the mesh inside that
        /// band. Example: renderOrder 2, no shift, z 0 gives clamp01(0.5) = 0.5, so (1 + 2 - 0.5) *
        /// 1000000 = 2,500,000, plus the hierarchy index. A z of 50 or more gives 2,000,000 and a z
        /// of -50 or less gives 3,000,000, so a higher z sorts earlier.
        /// </summary>
        public int VirtualRenderOrder
        {
            get
            {
                var z = GetZ(transform);
                int index = (hierarchyIndexOverride == -1) ? hierarchyIndex : hierarchyIndexOverride;
                return (int) ((1 + shiftSortingOrder + renderOrder - Mathf.Clamp01(z / 100f + 0.5f)) * 1000000f) +
                       index;
            }
        }

        public virtual int SortingOrder
        {
            get { return sortingOrder; }
            set { sortingOrder = value; }
        }

        public virtual int RendererSortingOrder
        {
            get { return rendererSortingOrder; }
            set
            {
                // The renderer may not exist yet; the stored value is applied later when
                // CreateRenderer adds it.
                if (meshRenderer != null)
                {
                    meshRenderer.sortingOrder = value;
                }

                rendererSortingOrder = value;
            }
        }

        public Scene GetScene()
        {
            return node.scene;
        }

        public int GetSortingOrder()
        {
            return RendererSortingOrder;
        }

        public bool VisibleInHierarchy
        {
            // Counts as visible only when the node is visible and a renderer exists and is
            // enabled.
            get { return node.Visible && meshRenderer != null && meshRenderer.enabled; }
        }

        public virtual void UpdateVisibility(bool visible, float opacity)
        {
            // Zero opacity always hides the renderer and collider, whatever visibility the caller
            // passed.
            if (opacity == 0)
            {
                visible = false;
            }

            this.visible = visible;

            if (meshRenderer != null)
            {
                rendererEnabled = visible;
                meshRenderer.enabled = rendererEnabled && internalVisible;
            }

            // The collider is created the first time it is both referenced and visible; otherwise
            // an existing one just follows those conditions.
            if (meshCollider == null && colliderReferenceCount > 0 && visible)
            {
                CreateCollider();

                if (meshCollider != null)
                    meshCollider.enabled = true;
            }
            else if (meshCollider != null)
            {
                meshCollider.enabled = colliderReferenceCount > 0 && visible;
            }

            if (mesh != null)
            {
                // Example: opacity 0.5 with defaultOpacity 1 gives 127.5, which truncates to alpha
                // 127. The colour array is rewritten only when this byte changes.
                var c = (byte) (opacity * defaultOpacity * 255f);

                if (c != color.a)
                {
                    color.a = c;
                    mesh.colors32 = GetColorsArray(mesh.vertexCount, color);
                }
            }
        }

        public virtual bool Visible
        {
            get { return internalVisible; }
            set
            {
                // The renderer and collider are touched only on an actual change.
                if (internalVisible != value)
                {
                    internalVisible = value;

                    if (meshRenderer != null)
                    {
                        meshRenderer.enabled = rendererEnabled && internalVisible;
                    }

                    // Uses the same rule as UpdateVisibility, with rendererEnabled standing in for
                    // the last visibility passed there.
                    if (meshCollider == null && colliderReferenceCount > 0 && rendererEnabled && internalVisible)
                    {
                        CreateCollider();

                        if (meshCollider != null)
                            meshCollider.enabled = true;
                    }
                    else if (meshCollider != null)
                    {
                        meshCollider.enabled = colliderReferenceCount > 0 && rendererEnabled && internalVisible;
                    }
                }
            }
        }

        public virtual bool IsEmpty
        {
            get { return mesh == null || mesh.vertices.Length == 0; }
        }

        public Collider GetCollider()
        {
            return meshCollider;
        }

        public Mesh GetMesh()
        {
            return mesh;
        }

        /// <summary>
        /// Raising the count above zero creates and enables the collider when the renderer, node,
        /// opacity and last visibility all allow it. Dropping it to zero disables the collider,
        /// which is kept for reuse.
        /// </summary>
        public int ColliderReferenceCount
        {
            get { return colliderReferenceCount; }
            set
            {
                if (colliderReferenceCount != value)
                {
                    // Negative values clamp to zero, so an extra RemoveEvent cannot leave the
                    // count below zero.
                    colliderReferenceCount = Mathf.Max(value, 0);

                    var enabled =
                        colliderReferenceCount > 0 && (meshRenderer == null || meshRenderer.enabled)
                                                   && node.Visible && node.Opacity != 0f && visible;

                    if (enabled)
                    {
                        if (meshCollider == null)
                        {
                            CreateCollider();
                        }

                        if (meshCollider != null)
                            meshCollider.enabled = true;
                    }
                    else
                    {
                        if (meshCollider != null)
                            meshCollider.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// On first access, copies every shared material, assigns the copies to the renderer, and
        /// swaps them into the scene's AR default-painting table when this node already has an
        /// entry there. Later accesses return the same copies.
        /// </summary>
        public Material[] MaterialsClone
        {
            get
            {
                if (materialsClone == null && materials != null)
                {
                    materialsClone = new Material[materials.Length];

                    for (var i = 0; i < materials.Length; i++)
                    {
                        materialsClone[i] = new Material(materials[i]);
                    }

                    meshRenderer.sharedMaterials = materialsClone;

                    if (node.player != null
                        && node.player.arDefaultPainting
                        && node.scene.defaultArTextureMaterials != null
                        && node.scene.defaultArTextureMaterials.ContainsKey(node.id))
                    {
                        node.scene.defaultArTextureMaterials[node.id] = materialsClone;
                    }
                }

                return materialsClone;
            }
        }

        public virtual void SetMask(Vector4 maskRect)
        {
            // Only clipping meshes get a mask; the first call creates the material clones.
            if (clipping)
            {
                var materialsClone = this.MaterialsClone;

                if (materialsClone != null)
                {
                    foreach (var m in materialsClone)
                    {
                        m.EnableKeyword("MASK");
                        m.SetVector("_MaskRect", maskRect);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SetMask, this does not check clipping, so calling it creates clones whenever
        /// materials exist.
        /// </summary>
        public void RemoveMask()
        {
            var materialsClone = this.MaterialsClone;

            if (materialsClone != null)
            {
                foreach (var m in materialsClone)
                {
                    m.DisableKeyword("MASK");
                }
            }
        }

        /// <summary>
        /// A table holding only the key "original" copies an existing component instead of reading
        /// geometry.
        /// </summary>
        public override void Initialize(Hashtable data)
        {
            if (data.Count == 1 && data.ContainsKey("original"))
            {
                this.Initialize(data["original"] as MeshComponent);
                return;
            }

            initialOpacity = data.GetFloat("opacity", 1f);
            defaultOpacity = initialOpacity;
            // Colour alpha is derived here with defaultOpacity, which is set from initialOpacity
            // on the line above.
            color = data.GetColor32("color", Color.white, defaultOpacity);
            // The render order comes from the node's own data, not from this component table.
            sortingOrder = renderOrder = node.data.Get<int>("render_order", 0);
            clipping = data.Get<bool>("clipping", false);

            // autoFill must be read before CreateMesh, because GetShaderName uses it to choose the
            // AR shader.
            var ap = data.Get<Hashtable>("augmented_paint");
            if (ap != null)
            {
                autoFill = ap.Get<bool>("autofill", false);
            }

            CreateMesh(data);
            CreateRenderer(data);

            // Goes through the property so that the renderer, if CreateRenderer made one, gets the
            // sorting order too.
            RendererSortingOrder = sortingOrder;

            // Popup, HUD and HUDPopup scenes move the object to their own layer; other scene types
            // keep the current layer.
            if (node.scene.type == Scene.Type.Popup)
            {
                gameObject.layer = (int)Constants.Layer.Popup;
            }
            else if (node.scene.type == Scene.Type.HUD)
            {
                gameObject.layer = (int)Constants.Layer.HUD;
            }
            else if (node.scene.type == Scene.Type.HUDPopup)
            {
                gameObject.layer = (int)Constants.Layer.HUDPopup;
            }

            // The geometry arrays are taken out of the table once the mesh holds them.
            data.Remove("vertices");
            data.Remove("uv0");
            data.Remove("uv1");
            data.Remove("indices");
        }

        /// <summary>
        /// Copies geometry into a new Mesh and sets colours from the copied tint. It shares the
        /// same materials array reference. The mask is copied only when the source's clones match
        /// its material count one to one.
        /// </summary>
        public virtual void Initialize(MeshComponent m)
        {
            initialOpacity = m.initialOpacity;
            defaultOpacity = initialOpacity;
            color = m.color;
            sortingOrder = m.sortingOrder;
            clipping = m.clipping;
            renderOrder = m.renderOrder;
            hierarchyIndexOverride = m.hierarchyIndexOverride;
            hierarchyIndex = m.hierarchyIndex;

            materials = m.materials;

            mesh = new Mesh();
            mesh.vertices = m.mesh.vertices;
            mesh.uv = m.mesh.uv;
            mesh.uv2 = m.mesh.uv2;
            mesh.colors32 = GetColorsArray(mesh.vertexCount, color);

            mesh.subMeshCount = m.mesh.subMeshCount;

            for (var i = 0; i < mesh.subMeshCount; i++)
            {
                mesh.SetTriangles(m.mesh.GetTriangles(i), i);
            }

            mesh.RecalculateBounds();

            CreateRenderer(null);

            RendererSortingOrder = sortingOrder;

            gameObject.layer = m.gameObject.layer;

            // Only materials with the MASK keyword get it enabled on this copy, together with
            // their mask rectangle.
            if (clipping && m.materialsClone != null && this.materials.Length == m.materialsClone.Length)
            {
                var materialsClone = this.MaterialsClone;

                for (var i = 0; i < m.materialsClone.Length; i++)
                {
                    var material = m.materialsClone[i];

                    if (material.IsKeywordEnabled("MASK"))
                    {
                        materialsClone[i].EnableKeyword("MASK");
                        materialsClone[i].SetVector("_MaskRect", material.GetVector("_MaskRect"));
                    }
                }

                meshRenderer.sharedMaterials = materialsClone;
            }
        }

        /// <summary>
        /// Returns the component to its initialised state: opacity, sort order, no collider
        /// references, and the shared materials back on the renderer. The collider is disabled but
        /// kept.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            defaultOpacity = initialOpacity;
            hierarchyIndexOverride = -1;
            colliderReferenceCount = 0;
            if (meshCollider != null)
                meshCollider.enabled = false;
            RendererSortingOrder = renderOrder;

            if (materialsClone != null)
            {
                foreach (var m in materialsClone)
                {
                    // The clones belong to this component, unlike the shared materials, so they
                    // are destroyed here.
                    Destroy(m);
                }

                materialsClone = null;
                meshRenderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Adds the renderer and filter only when both materials and mesh exist. Otherwise
        /// meshRenderer stays null and the component renders nothing.
        /// </summary>
        protected virtual void CreateRenderer(Hashtable data)
        {
            if (materials != null && mesh != null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
                meshRenderer.sortingOrder = rendererSortingOrder;
                meshRenderer.sharedMaterials = materials;

                meshFilter = gameObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = mesh;
            }
        }

        /// <summary>
        /// The collider is created disabled; callers enable it after checking visibility and
        /// references.
        /// </summary>
        protected virtual void CreateCollider()
        {
            if (meshCollider == null)
            {
                CreateColliderMesh();

                var c = gameObject.AddComponent<MeshCollider>();
                c.sharedMesh = colliderMesh;
                c.enabled = false;

                meshCollider = c;
            }
        }

        /// <summary>
        /// For every triangle (a, b, c), also adds (b, a, c) with the opposite winding, so the
        /// collider has faces pointing both ways. Example: indices 0,1,2,0,2,3 become twelve
        /// entries, ending with 1,0,2 and 2,0,3.
        /// </summary>
        protected virtual void CreateColliderMesh()
        {
            if (colliderMesh == null && mesh != null)
            {
                colliderMesh = new Mesh();
                colliderMesh.vertices = mesh.vertices;
                colliderMesh.subMeshCount = mesh.subMeshCount;

                for (var i = 0; i < mesh.subMeshCount; i++)
                {
                    var indices = mesh.GetIndices(i);
                    var l = indices.Length;

                    // Doubles the length so the reversed copies fill the second half, starting at
                    // offset l.
                    Array.Resize(ref indices, indices.Length * 2);

                    for (int j = 0; j < l; j += 3)
                    {
                        indices[j + l + 1] = indices[j];
                        indices[j + l] = indices[j + 1];
                        indices[j + l + 2] = indices[j + 2];
                    }

                    colliderMesh.SetTriangles(indices, i);
                }

                colliderMesh.RecalculateBounds();
            }
        }

        /// <summary>
        /// Builds the shader name from the "shader" value, default "Default", plus suffixes. A
        /// popup scene adds "Popup" and ignores AR painting. AR painting adds "ARPaint", followed
        /// by "Default" or "AutoFill" when those modes apply. Example: "DefaultARPaintAutoFill".
        /// </summary>
        protected virtual string GetShaderName(Hashtable data)
        {
            var shader = data.Get<string>("shader", "Default");

            if (node.scene.type == Scene.Type.Popup)
            {
                shader += "Popup";
            }
            else if (data.ContainsKey("augmented_paint"))
            {
                shader += "ARPaint";

                if (node.player.arDefaultPainting)
                {
                    shader += "Default";
                }
                else if (autoFill)
                {
                    shader += "AutoFill";
                }
            }

            return shader;
        }

        protected virtual void CreateMesh(Hashtable data)
        {
            // An empty table leaves mesh null, so CreateRenderer later adds nothing.
            if (data.Count == 0)
            {
                return;
            }

            Vector3[] vertices;
            Vector2[] uv0 = null;
            Vector2[] uv1 = null;
            int[][] indices;

            // A "width" without vertices builds a centred quad with one material. Example: width
            // 100, height 50 and pivot (0,0) give corners from (-50,-25) to (50,25). The two
            // triangles are 0,1,2 and 0,2,3, with UVs running from 0 to 1.
            if (data.ContainsKey("width") && !data.ContainsKey("vertices"))
            {
                materials = new[] {new Material(Shader.Find("BookPlayer/" + GetShaderName(data)))};
                var pivot = data.Get<Vector2>("pivot", Vector2.zero);
                var width = data.GetFloat("width", 0f) / 2f;
                var height = data.GetFloat("height", 0f) / 2f;

                vertices = new[]
                {
                    (Vector3) (new Vector2(-width, -height) + pivot),
                    (Vector3) (new Vector2(width, -height) + pivot),
                    (Vector3) (new Vector2(width, height) + pivot),
                    (Vector3) (new Vector2(-width, height) + pivot),
                };
                indices = new[] {new[] {0, 1, 2, 0, 2, 3}};

                uv0 = new[]
                {
                    new Vector2(0, 0),
                    new Vector2(1, 0),
                    new Vector2(1, 1),
                    new Vector2(0, 1)
                };
            }
            else
            {
                // Without a direct "materials" entry, geometry is read from the sub-table for the
                // player's locale, else from "default", else from this table itself.
                if (!data.ContainsKey("materials"))
                {
                    if (data.ContainsKey(node.player.locale))
                    {
                        data = data.Get<Hashtable>(node.player.locale, data);
                    }
                    else
                    {
                        data = data.Get<Hashtable>("default", data);
                    }
                }

                var materials = data.Get<ArrayList>("materials");

                if (materials != null)
                {
                    var hasArPaint = data.ContainsKey("augmented_paint");
                    var shaderName = this.GetShaderName(data);

                    this.materials = new Material[materials.Count];

                    for (var i = 0; i < materials.Count; i++)
                    {
                        var m = materials[i] as Hashtable;

                        this.materials[i] =
                            node.player.materialPool.Register(node, shaderName,
                                m.Get<string>("key"), m.Get<string>("key2", null),
                                delegate(Material material, int index)
                                {
                                    if (material.mainTexture != null)
                                    {
                                        TextureLoaded(material, index);
                                    }

                                    if (this.materialsClone != null)
                                    {
                                        materialsClone[index].CopyPropertiesFromMaterial(material);
                                        meshRenderer.sharedMaterials = materialsClone;
                                    }
                                }, i);
                    }

                    // In AR default-painting mode, the shared materials are recorded per node id
                    // in the scene; MaterialsClone later replaces that entry with its copies.
                    if (hasArPaint
                        && node.player != null
                        && node.player.arDefaultPainting)
                    {
                        if (node.scene.defaultArTextureMaterials == null)
                        {
                            node.scene.defaultArTextureMaterials = new Dictionary<int, Material[]>();
                        }

                        node.scene.defaultArTextureMaterials[node.id] = this.materials;
                    }
                }

                vertices = data.Get<Vector3[]>("vertices");
                var indicesArrayList = data.Get<ArrayList>("indices");
                indices = new int[indicesArrayList.Count][];

                for (var i = 0; i < indices.Length; i++)
                {
                    indices[i] = (int[]) indicesArrayList[i];
                }

                uv0 = data.Get<Vector2[]>("uv0");
                uv1 = data.Get<Vector2[]>("uv1");

                var ap = data.Get<Hashtable>("augmented_paint", null);

                // Maps each second UV from the region's pixel grid into the whole AR paint image:
                // scale it to the region size, rotate by angle, scale again, offset by position,
                // then normalise with y flipped. Example: angle 0, scale (1,1), size (101,101),
                // position (10,20), image (200,200) and uv (0.5,0.5) give (0.3, 0.65).
                if (ap != null && uv1 != null)
                {
                    var scale = ap.Get<Vector2>("scale");
                    var angle = ap.GetFloat("angle", 0f) * Mathf.Deg2Rad;
                    var position = ap.Get<Vector2>("position");
                    var size = ap.Get<Vector2>("size");

                    var imageSize = node.scene.data.Get<Vector2>("augmented_paint_size");

                    var cosA = Mathf.Cos(angle);
                    var sinA = Mathf.Sin(angle);

                    for (var i = 0; i < uv1.Length; i++)
                    {
                        var uv = uv1[i];

                        var x2 = uv.x * (size.x - 1);
                        var y2 = (1f - uv.y) * (size.y - 1);

                        var x3 = (cosA * x2 - sinA * y2) * scale.x;
                        var y3 = (cosA * y2 + sinA * x2) * scale.y;

                        uv1[i] = new Vector2((x3 + position.x) / imageSize.x, 1f - (y3 + position.y) / imageSize.y);
                    }
                }
            }

            mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uv0;
            mesh.uv2 = uv1;
            // The tint is applied as per-vertex colours.
            mesh.colors32 = GetColorsArray(vertices.Length, color);

            // Each index list becomes its own submesh, matched to the material with the same
            // index.
            mesh.subMeshCount = indices.Length;

            for (var i = 0; i < indices.Length; i++)
            {
                mesh.SetTriangles(indices[i], i);
            }

            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Hook for subclasses, called from the pool callback only when the loaded material has a
        /// main texture.
        /// </summary>
        protected virtual void TextureLoaded(Material m, int index)
        {
        }

        /// <summary>
        /// Registers with the player's render order manager while enabled; OnDisable unregisters.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (node != null)
            {
                node.player.renderOrderManager.Register(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (node != null)
            {
                node.player.renderOrderManager.UnRegister(this);
            }

            // Restores the untouched geometry, so the next SetSWFProperties snapshots clean
            // vertices again.
            if (mesh != null && swfOriginalVertices != null)
            {
                mesh.vertices = swfOriginalVertices;
                swfOriginalVertices = null;
            }
        }

        /// <summary>
        /// Frees only objects this component created: clones, meshes and collider. The pooled
        /// materials are left alone.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (materialsClone != null)
            {
                foreach (var m in materialsClone)
                {
                    Destroy(m);
                }

                materialsClone = null;
            }

            if (mesh != null)
            {
                Destroy(mesh);
                mesh = null;
            }

            if (colliderMesh != null)
            {
                Destroy(colliderMesh);
                colliderMesh = null;
            }

            if (meshCollider != null)
            {
                Destroy(meshCollider);
                meshCollider = null;
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            if (onTriggerEnter != null)
            {
                onTriggerEnter(collider);
            }
        }

        void OnTriggerExit(Collider collider)
        {
            if (onTriggerExit != null)
            {
                onTriggerExit(collider);
            }
        }

        /// <summary>
        /// Rebuilds the vertices from the saved originals: shift by twice the pivot, apply the 2x2
        /// matrix (scaleX, rotate1; rotate0, scaleY) with y negated, then flip y back. Example:
        /// vertex (1,1) with zero pivot, unit scale and zero rotation maps to (1,1). The resulting
        /// z is 0.
        /// </summary>
        public void SetSWFProperties(float pivotX, float pivotY, float rotate0, float rotate1, float scaleX,
            float scaleY, Color32 color)
        {
            if (mesh != null)
            {
                if (swfOriginalVertices == null)
                {
                    swfOriginalVertices = mesh.vertices;
                }

                var vertices = GetVerticesArray(swfOriginalVertices.Length);

                for (var i = 0; i < vertices.Length; i++)
                {
                    var v = swfOriginalVertices[i];
                    var x1 = v.x + 2f * pivotX;
                    var y1 = v.y - 2f * pivotY;
                    var x2 = x1 * scaleX - y1 * rotate1;
                    var y2 = x1 * rotate0 - y1 * scaleY;

                    vertices[i] = new Vector3(x2, -y2);
                }

                mesh.vertices = vertices;

                // Multiplies each channel by the base tint on a 0 to 255 scale. Example: 255 times
                // 128, divided by 255, gives 128.
                var newColor = new Color32(
                    (byte) ((this.color.r * color.r) / 255),
                    (byte) ((this.color.g * color.g) / 255),
                    (byte) ((this.color.b * color.b) / 255),
                    (byte) ((this.color.a * color.a) / 255)
                );

                mesh.colors32 = GetColorsArray(mesh.vertices.Length, newColor);
                mesh.RecalculateBounds();

                // The collider mesh shares vertex order with the render mesh, so the new vertices
                // fit its doubled indices. Assigning sharedMesh again makes the collider use the
                // new shape.
                if (colliderMesh != null && meshCollider != null && meshCollider.enabled)
                {
                    colliderMesh.vertices = vertices;
                    colliderMesh.RecalculateBounds();

                    ((MeshCollider)meshCollider).sharedMesh = colliderMesh;
                }
            }
        }

        /// <summary>
        /// Keeps one trigger entry per event type and removes the listener before adding it, so it
        /// is not registered twice. The collider reference count still rises on every call.
        /// </summary>
        public void AddEvent(EventTriggerType triggerType, UnityAction<BaseEventData> action)
        {
            var t = GetComponent<EventTrigger>();

            if (t == null)
            {
                t = gameObject.AddComponent<EventTrigger>();
            }

            var e = t.triggers.Find(delegate(EventTrigger.Entry trigger) { return trigger.eventID == triggerType; });

            if (e == null)
            {
                e = new EventTrigger.Entry();
                e.eventID = triggerType;
                e.callback = new EventTrigger.TriggerEvent();
                e.callback.AddListener(action);

                t.triggers.Add(e);
            }
            else
            {
                e.callback.RemoveListener(action);
                e.callback.AddListener(action);
            }

            ++ColliderReferenceCount;
        }

        public void RemoveEvent(EventTriggerType triggerType, UnityAction<BaseEventData> action)
        {
            var t = GetComponent<EventTrigger>();

            if (t == null)
            {
                return;
            }

            // The count drops whenever an entry for this type exists, even if the action was not
            // registered on it.
            var e = t.triggers.Find(delegate(EventTrigger.Entry trigger) { return trigger.eventID == triggerType; });

            if (e != null)
            {
                e.callback.RemoveListener(action);
                --ColliderReferenceCount;
            }
        }
    }
}
