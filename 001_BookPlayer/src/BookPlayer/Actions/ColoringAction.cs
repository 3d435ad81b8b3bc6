/*
 * Lets the user recolor target meshes in one of two modes. In tap mode, a click fades the
 * materials from their old color to the selected color through the shader's _Transition value. In
 * brush mode, pointer drags paint into half-resolution brush textures. Awake switches each
 * material to the coloring shader and binds either the shared animation texture or a brush
 * texture. In brush mode it also writes screen-space coordinates into uv2. Start and StopPlaying
 * attach and detach the pointer handlers, and PointerDown and Drag feed stroke segments to
 * DrawOnBrushTexture, which fills triangles row by row using RunTriangleEdge's row buffers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BookPlayer.Actions
{
	public class ColoringAction: BaseAction
	{
		/// <summary>
		/// Static, so every non-brush instance binds the same texture; it is loaded from Resources
		/// only once.
		/// </summary>
		static Texture2D animationTexture;
		/// <summary>
		/// Stops handlers from being added twice; Start sets it and StopPlaying clears it.
		/// </summary>
		bool eventAssigned;
		bool unique;
		bool brush;
		/// <summary>
		/// Keyed by the instance id of a material's main texture, so all materials sharing one main
		/// texture, across all instances, paint into one brush texture.
		/// </summary>
		static Dictionary<int, Texture2D> brushTextures;
		/// <summary>
		/// Pixel copy of each brush texture under the same key; painting edits this array and then
		/// uploads it, so the texture is never read back.
		/// </summary>
		static Dictionary<int, Color32[]> brushColors;
		List<Material> materials;
		/// <summary>
		/// Node hit at pointer-down; Drag keeps painting on it wherever the pointer moves.
		/// </summary>
		Node brushingNode;
		/// <summary>
		/// Last painted screen position; each drag paints the segment from here to the new pointer
		/// position.
		/// </summary>
		Vector3 brushPoint;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			unique = data.Get<bool>("unique", false);
			brush = data.Get<bool>("brush", false);
		}

		public override void Awake()
		{
			base.Awake();

			if(brush)
			{
				// Created lazily; ResetAction nulls both, so the next brush-mode Awake rebuilds
				// them empty.
				if(brushTextures == null)
				{
					brushTextures = new Dictionary<int, Texture2D>();
					brushColors = new Dictionary<int, Color32[]>();
				}
			}
			else
			{
				if(animationTexture == null)
				{
					animationTexture = Resources.Load<Texture2D>("Textures/coloring_animation");
				}
			}

			materials = new List<Material>();

			foreach(Node targetNode in targetNodes)
			{
				if(targetNode == null || targetNode.meshComponent == null) continue;

				foreach(Material targetMaterial in targetNode.meshComponent.MaterialsClone)
				{
					targetMaterial.shader = Shader.Find("BookPlayer/Coloring");
					// Both colors start white, so the first tap transitions from white to the
					// selected color.
					targetMaterial.SetColor("_Color", Color.white);
					targetMaterial.SetColor("_OldColor", Color.white);

					if(brush)
					{
						int instanceId = targetMaterial.mainTexture.GetInstanceID();
						Texture2D brushTexture;

						if(!brushTextures.TryGetValue(instanceId, out brushTexture))
						{
							// Half the main texture's size, e.g. 1024x512 becomes 512x256; Point
							// filtering shows each painted texel as a hard-edged block.
							brushTexture = new Texture2D(targetMaterial.mainTexture.width / 2, targetMaterial.mainTexture.height / 2, TextureFormat.ARGB32, false);
							brushTexture.filterMode = FilterMode.Point;
							brushTextures[instanceId] = brushTexture;

							// Every texel starts opaque white, and the same array is kept for
							// later painting.
							Color32[] colors = new Color32[(targetMaterial.mainTexture.width / 2) * (targetMaterial.mainTexture.height / 2)];

							for(int i = 0; i < colors.Length; i++)
							{
								colors[i] = new Color32(255, 255, 255, 255);
							}

							brushTexture.SetPixels32(colors);
							brushTexture.Apply();

							brushColors[instanceId] = colors;
						}

						targetMaterial.EnableKeyword("BRUSH");
						targetMaterial.SetTexture("_AnimationTex", brushTexture);
					}
					else
					{
						targetMaterial.DisableKeyword("BRUSH");
						targetMaterial.SetTexture("_AnimationTex", animationTexture);
					}

					materials.Add(targetMaterial);
				}

				if(brush)
				{
					// Stores each vertex's screen position at Awake time, divided by screen size,
					// as uv2; e.g. a vertex at (480,270) on a 960x540 screen gets (0.5,0.5). Later
					// camera or node movement does not update it.
					Mesh mesh = targetNode.meshComponent.GetMesh();
					Vector3[] vertices = mesh.vertices;

					Vector2[] uvArray = new Vector2[vertices.Length];

					Transform transform = targetNode.transform;
					Camera camera = targetNode.scene.sceneCamera.renderCamera;

					for(int i = 0; i < vertices.Length; i++)
					{
						Vector2 position = camera.WorldToScreenPoint(transform.TransformPoint(vertices[i]));

						uvArray[i] = new Vector2(position.x / Screen.width, position.y / Screen.height);
					}

					mesh.uv2 = uvArray;
				}
			}
		}

		public override void ResetAction()
		{
			// Destroys the brush textures of every instance, since the dictionaries are static.
			if(brushTextures != null)
			{
				foreach(Texture2D texture in brushTextures.Values)
				{
					if(texture != null)
					{
						UnityEngine.Object.Destroy(texture);
					}
				}
			}

			materials = null;
			brushTextures = null;
			brushColors = null;
			brushingNode = null;
			// The row buffers are rebuilt lazily on the next draw.
			startU = null;
			endU = null;
			startXY = null;
			endXY = null;

			base.ResetAction();
		}

		public override void Start()
		{
			// Removes any existing handlers and stops running tweens first, so a restart never
			// registers the handlers twice.
			StopPlaying();

			if(!eventAssigned)
			{
				foreach(Node targetNode in targetNodes)
				{
					if(targetNode == null || targetNode.meshComponent == null) continue;

					targetNode.meshComponent.AddEvent(EventTriggerType.PointerClick, TapEvent);
					targetNode.meshComponent.AddEvent(EventTriggerType.PointerDown, PointerDownEvent);
					targetNode.meshComponent.AddEvent(EventTriggerType.Drag, DragEvent);
				}

				eventAssigned = true;
			}
		}

		public override void StopPlaying()
		{
			Tween.Stop(this);

			if(targetNodes != null && eventAssigned)
			{
				foreach(Node targetNode in targetNodes)
				{
					if(targetNode == null || targetNode.meshComponent == null) continue;

					targetNode.meshComponent.RemoveEvent(EventTriggerType.PointerClick, TapEvent);
					targetNode.meshComponent.RemoveEvent(EventTriggerType.PointerDown, PointerDownEvent);
					targetNode.meshComponent.RemoveEvent(EventTriggerType.Drag, DragEvent);
				}
				
				eventAssigned = false;
			}
		}

		private void TapEvent(BaseEventData baseEventData)
		{
			// Taps do nothing in brush mode; painting goes through PointerDown and Drag instead.
			if(!(baseEventData is PointerEventData) || brush) return;

			// Start fires first, Changed fires only when a color is applied, and Complete fires on
			// every accepted tap.
			InvokeRelations("Start");

			PointerEventData pointerEventData = (PointerEventData)baseEventData;

			if(unique)
			{
				// Only the tapped node's materials change; this local array hides the materials
				// field.
				Node targetNode = pointerEventData.pointerPress.GetComponent<Node>();
				Material[] materials = targetNode.meshComponent.MaterialsClone;

				foreach(Material material in materials)
				{
					// Resetting _Transition and copying the current color into _OldColor happen
					// before the new color is set, and the tween then writes its value into
					// _Transition on each update.
					material.SetFloat("_Transition", 0f);
					material.SetColor("_OldColor", material.GetColor("_Color"));
					material.color = SetColorAction.selectedColor;
				}

				Tween.Value(0.25f, 0f)
				.OnUpdate((float f) =>
				{
					foreach(Material material in materials)
					{
						material.SetFloat("_Transition", f);
					}
				})
				.Start();

				InvokeRelations("Changed");
			}
			else
			{
				// Only the first material is checked, so tapping again with the same color fires
				// neither a tween nor Changed.
				if(materials != null && materials.Count > 0 && materials[0].color != SetColorAction.selectedColor)
				{
					materials.ForEach((Material material) =>
					{
						material.SetFloat("_Transition", 0f);
						material.SetColor("_OldColor", material.GetColor("_Color"));
						material.color = SetColorAction.selectedColor;
					});

					Tween.Value(0.25f, 0f)
					.OnUpdate((float f) =>
					{
						materials.ForEach((Material material) =>
						{
							material.SetFloat("_Transition", f);
						});
					})
					.Start();
	
					InvokeRelations("Changed");
				}
			}

			InvokeRelations("Complete");
		}
		
		int[] startU;
		int[] endU;
		Vector2[] startXY;
		Vector2[] endXY;

		/// <summary>
		/// Distance from a point to the segment. If the point lies past the end, it returns the
		/// distance to the end; past the start, the distance to the start; otherwise the
		/// perpendicular distance via a 2D cross product with the unit direction. Example: segment
		/// (0,0)-(10,0), point (5,3) gives 3; point (13,4) gives 5. For a zero-length segment the
		/// first branch always returns the plain distance, which makes a round dab.
		/// </summary>
		static float DistanceToLine(Vector2 start, Vector2 end, Vector2 direction, float sqrLength, Vector2 point)
		{
			float sqrDistanceToStart = (point - start).sqrMagnitude;
			float sqrDistanceToEnd = (point - end).sqrMagnitude;

			if(sqrDistanceToStart >= sqrLength && sqrDistanceToEnd <= sqrDistanceToStart)
			{
				return Mathf.Sqrt(sqrDistanceToEnd);
			}

			if(sqrDistanceToEnd >= sqrLength && sqrDistanceToStart <= sqrDistanceToEnd)
			{
				return Mathf.Sqrt(sqrDistanceToStart);
			}

			return Mathf.Abs(direction.x * (point.y - start.y) - direction.y * (point.x - start.x));
		}

		/// <summary>
		/// Paints the stroke from fromPoint to toPoint, given in screen pixels, into the brush
		/// textures of the renderer's sub-meshes. Triangles are tested in screen space but filled
		/// in brush-texture space, and each texel carries an interpolated screen position that is
		/// used to measure its distance to the stroke.
		/// </summary>
		void DrawOnBrushTexture(MeshRenderer renderer, Mesh mesh, Matrix4x4 local2world, Camera cam, Vector2 fromPoint, Vector2 toPoint)
		{
			float radius = SetBrushAction.Radius;
			float brushLimit = radius * 1.5f;

			// A radius under one pixel paints nothing.
			if(radius < 1f) return;

			// Hardness 0..10 maps to 0..1, and clamp caps how much one pass can blend, at least
			// 0.2. Example: hardness 5 gives 0.5 and 0.5; a texel at half the radius gets
			// (0.5/0.6) clamped to 0.833, times 0.5, which is about a 42% blend toward the
			// selected color.
			float hardness = Mathf.Clamp01(SetBrushAction.Hardness / 10f);
			float clamp = Mathf.Max(hardness, 0.2f);

			if(startU == null)
			{
				// Each buffer holds one entry per texture row, so at most 2048 rows can be filled;
				// RunTriangleEdge clamps rows beyond that.
				startU = new int[2048];
				endU = new int[2048];
				startXY = new Vector2[2048];
				endXY = new Vector2[2048];
			}

			Vector2 path = (toPoint - fromPoint).normalized;
			float sqrLength = (toPoint - fromPoint).sqrMagnitude;

			// Unity's Mesh.vertices returns a copy, so overwriting these entries with screen
			// positions leaves the mesh untouched.
			Vector3[] vertices = mesh.vertices;

			for(int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = cam.WorldToScreenPoint(local2world.MultiplyPoint(vertices[i]));
			}

			Vector2[] uv = mesh.uv;

			for(int submesh = 0; submesh < mesh.subMeshCount; submesh++)
			{
				// Sub-mesh index and material index line up.
				Material material = renderer.sharedMaterials[submesh];// Needed to obtain correct brush and color
				Texture texture = material.mainTexture;
				int instanceId = texture.GetInstanceID();

				Texture2D brushTexture;

				// Sub-meshes whose main texture has no brush texture are left unpainted.
				if(!brushTextures.TryGetValue(instanceId, out brushTexture)) continue;

				Color32[] colors = brushColors[instanceId];

				int width = brushTexture.width;
				int height = brushTexture.height;
				Vector2 size = new Vector2(width, height);
				Color32 selectedColor = SetColorAction.selectedColor;
				int[] triangles = mesh.GetTriangles(submesh);

				for(int v = 0; v < triangles.Length; v += 3)
				{
					// The z component is dropped, so the stroke test works on screen x and y only.
					Vector2 posA = vertices[triangles[v]];
					Vector2 posB = vertices[triangles[v + 1]];
					Vector2 posC = vertices[triangles[v + 2]];

					// A triangle is skipped when all three corners lie more than 1.5 radii from
					// the stroke.
					if(DistanceToLine(fromPoint, toPoint, path, sqrLength, posA) > brushLimit &&
					   DistanceToLine(fromPoint, toPoint, path, sqrLength, posB) > brushLimit &&
					   DistanceToLine(fromPoint, toPoint, path, sqrLength, posC) > brushLimit)
					{
						continue;
					}

					Vector2 uvA = uv[triangles[v]];
					Vector2 uvB = uv[triangles[v + 1]];
					Vector2 uvC = uv[triangles[v + 2]];

					// Converts uv to brush-texture pixels, e.g. uv (0.25,0.5) on a 512x256 texture
					// becomes (128,128).
					uvA.Scale(size);
					uvB.Scale(size);
					uvC.Scale(size);

					// Starts inverted so the three edges widen the row range to exactly the rows
					// they cover.
					int vMin = endU.Length - 1;
					int vMax = 0;

					RunTriangleEdge(0, posA, posB, uvA, uvB, ref vMin, ref vMax);
					RunTriangleEdge(1, posB, posC, uvB, uvC, ref vMin, ref vMax);
					RunTriangleEdge(2, posC, posA, uvC, uvA, ref vMin, ref vMax);

					// Rows above the texture's top edge are dropped.
					if(vMax >= height) vMax = height - 1;

					for(int v2 = vMin; v2 <= vMax; v2++)
					{
						int xStart;
						int xEnd;
						int xLength;
						Vector2 start;
						Vector2 end;
						Vector2 step;

						// The two edge crossings of a row can come in either order; the smaller x
						// is taken as the left end, and step is the screen-position change per
						// texel.
						if(startU[v2] < endU[v2])
						{
							xStart = startU[v2];
							xEnd = endU[v2];
							xLength = xEnd - xStart;
							start = startXY[v2];
							step = (endXY[v2] - start) / xLength;
						}
						else
						{
							xStart = endU[v2];
							xEnd = startU[v2];
							xLength = xEnd - xStart;
							start = endXY[v2];
							step = (startXY[v2] - start) / xLength;
						}

						// Texels left of the texture are skipped, with the screen position
						// advanced by the same count.
						if(xStart < 0)
						{
							start += step * -xStart;
							xStart = 0;
						}

						if(xEnd >= width) xEnd = width - 1;

						// Row-major index into colors; because the loop runs while p < end2, texel
						// xEnd itself is not painted.
						int start2 = xStart + v2 * width;
						int end2 = xEnd + v2 * width;

						for(int p = start2; p < end2; p++)
						{
							// Distance uses the texel's interpolated screen position, so the brush
							// radius is measured in screen pixels.
							float dist = DistanceToLine(fromPoint, toPoint, path, sqrLength, start);

							if(dist < radius)
							{
								colors[p] = Color32.Lerp(colors[p], selectedColor, Mathf.Clamp01(((1f - (dist / radius)) / (1.1f - hardness))) * clamp);
							}

							start += step;
						}
					}
				}

				// Uploaded once per sub-mesh, after all of its triangles are filled.
				brushTexture.SetPixels32(colors);
				brushTexture.Apply();
			}
		}

		/// <summary>
		/// Walks one triangle edge in increasing texture row. An edge whose uv y rises from its
		/// given start writes into the start buffers; one that falls is swapped and writes into the
		/// end buffers, so each row ends up with one crossing from each side. Example: (10,0) to
		/// (22,4) writes u = 10, 13, 16, 19, 22 into rows 0 to 4.
		/// </summary>
		void RunTriangleEdge(int idx, Vector3 startPos, Vector3 endPos, Vector2 startUv, Vector2 endUv, ref int vMin, ref int vMax)
		{
			Vector2[] startXY2;
			int[] startU2;

			if(startUv.y <= endUv.y)
			{
				startXY2 = startXY;
				startU2 = startU;
			}
			else
			{
				startXY2 = endXY;
				startU2 = endU;

				Vector3 temp1 = endPos;
				endPos = startPos;
				startPos = temp1;

				Vector2 temp2 = endUv;
				endUv = startUv;
				startUv = temp2;
			}

			int vStart = Mathf.RoundToInt(startUv.y);
			int vEnd = Mathf.RoundToInt(endUv.y);
			int vLength = vEnd - vStart;

			// A horizontal edge covers no rows, and skipping it also avoids dividing by zero.
			if(vLength == 0) return;

			float uStart = startUv.x;
			float uStep = (endUv.x - uStart) / vLength;

			Vector2 start = startPos;
			Vector2 step = (endPos - startPos) / vLength;

			// Rows below 0 are skipped, with u and screen position advanced to row 0.
			if(vStart < 0)
			{
				uStart += uStep * -vStart;
				start += step * -vStart;

				vStart = 0;
			}

			if(vEnd >= startU2.Length) vEnd = startU2.Length - 1;

			for(int i = vStart; i <= vEnd; i++)
			{
				startU2[i] = Mathf.RoundToInt(uStart);
				startXY2[i] = start;

				uStart += uStep;
				start += step;
			}

			// Widens the triangle's row range for the fill loop.
			if(vMin > vStart) vMin = vStart;
			if(vMax < vEnd) vMax = vEnd;
		}

		void PointerDownEvent(BaseEventData eventData)
		{
			if(!brush) return;

			PointerEventData pointerEventData = (PointerEventData)eventData;

			Node targetNode = pointerEventData.pointerCurrentRaycast.gameObject.GetComponent<Node>();

			if(targetNode == null || targetNode.meshComponent == null) return;

			brushingNode = targetNode;

			// A press paints a single dab because start and end are the same point.
			DrawOnBrushTexture(targetNode.GetComponent<MeshRenderer>(), targetNode.meshComponent.GetMesh(), targetNode.transform.localToWorldMatrix, pointerEventData.pressEventCamera, pointerEventData.position, pointerEventData.position);

			brushPoint = pointerEventData.position;
		}

		void DragEvent(BaseEventData eventData)
		{
			if(!brush) return;

			PointerEventData pointerEventData = (PointerEventData)eventData;

			Node targetNode = brushingNode;

			if(targetNode == null || targetNode.meshComponent == null) return;

			// Painting from the previous point to the current one keeps fast drags continuous.
			DrawOnBrushTexture(targetNode.GetComponent<MeshRenderer>(), targetNode.meshComponent.GetMesh(), targetNode.transform.localToWorldMatrix, pointerEventData.pressEventCamera, brushPoint, pointerEventData.position);

			brushPoint = pointerEventData.position;
		}
	}
}
