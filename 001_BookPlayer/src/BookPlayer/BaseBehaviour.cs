/*
 * Builds the player's object tree from nested Hashtable data. CreateChild makes a GameObject,
 * copies the shared player, project and scene references into the new script, and then calls
 * Initialize. Initialize attaches one component per entry in the "components" table and
 * recursively creates a child Node for each entry in the "nodes" list. Reset puts the subtree back
 * to the transforms stored in data and destroys any instantiated children. The project's reference
 * table maps ids to objects, and when two objects share an id the first one created keeps it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer
{
	public class BaseBehaviour : MonoBehaviour
	{
		[HideInInspector]
		public int id;
		[HideInInspector]
		public Player player;
		[HideInInspector]
		public Project project;
		[HideInInspector]
		public Scene scene;

		[HideInInspector]
		public BaseBehaviour parent;
		[HideInInspector]
		public BaseBehaviour[] children;
		[HideInInspector]
		public List<BaseBehaviour> instantiatedChildren;

		[HideInInspector]
		public MeshComponent meshComponent;
		[HideInInspector]
		public CameraComponent cameraComponent;
		[HideInInspector]
		public FrameAnimationComponent frameAnimationComponent;
		[HideInInspector]
		public AudioComponent audioComponent;
		[HideInInspector]
		public KaraokeComponent karaokeComponent;
		[HideInInspector]
		public ParticlesComponent particlesComponent;
		[HideInInspector]
		public TapZoneComponent tapZoneComponent;
		[HideInInspector]
		public ButtonComponent buttonComponent;
		[HideInInspector]
		public MazeComponent mazeComponent;
		[HideInInspector]
		public MaskComponent maskComponent;


		[HideInInspector]
		public Component[] components;
		[HideInInspector]
		public new Transform transform;
		[HideInInspector]
		public Hashtable data;

		/// <summary>
		/// Holds the rotation in degrees as it was given; the setter converts it with the
		/// RotSeq.zxy_r sequence before writing Unity euler angles.
		/// </summary>
		private Vector3 _localRotation = Vector3.zero;
		public Vector3 localRotation
		{
			get
			{
				return _localRotation;
			}
			set
			{
				_localRotation = value;
				transform.localEulerAngles = value.ThreeJs2UnityEuler(QuaternionExtensions.RotSeq.zxy_r);
			}
		}

		/// <summary>
		/// Falls back to the type name when the data has no name. A Scene is its own scene, a
		/// direct child of a Scene gets that Scene, and any other object inherits the parent's
		/// scene.
		/// </summary>
		public T CreateChild<T>(Hashtable h) where T : BaseBehaviour
		{
			string name = h.Get<string>("name");
			if (string.IsNullOrEmpty(name))
			{
				name = typeof(T).Name;
			}

			var go = new GameObject(name);
			go.transform.SetParent(transform);

			if (typeof(T) == typeof(Scene))
			{
				// Scene objects start inactive.
				go.SetActive(false);
			}

			var script = go.AddComponent<T>();
			script.id = h.Get<int>("id");
			script.transform = go.transform;
			script.parent = this;
			script.player = player;
			script.project = project;
			script.scene = (typeof(T) == typeof(Scene) ? script as Scene : (this is Scene ? this as Scene : scene));
			script.data = h;
			// Initialize runs only after the shared references are set, because the children it
			// creates copy player, project and scene from this object.
			script.Initialize();

			// Only the first object with a given id is registered; later duplicates keep their
			// place in the tree but are not stored.
			if (project != null && !project.references.ContainsKey(script.id))
			{
				project.references[script.id] = script;
			}

			return script;
		}

		/// <summary>
		/// Rotation is stored in radians in data and converted to degrees here. The object's own
		/// transform is reset first, then its components, then its children. The render order is
		/// updated after that, and instantiated children are destroyed last.
		/// </summary>
		public virtual void Reset()
		{
			transform.localPosition = data.Get("position", Vector3.zero);
			transform.localScale = data.Get("scale", Vector3.one);
			localRotation = data.Get("rotation", Vector3.zero) * Mathf.Rad2Deg;

			if (components != null)
			{
				foreach (BaseComponent component in components)
				{
					component.Reset();
				}
			}

			if (children != null)
			{
				foreach (BaseBehaviour child in children)
				{
					child.Reset();
				}
			}

			if (meshComponent != null)
			{
				player.renderOrderManager.UpdatePosition(meshComponent);
			}

			if (instantiatedChildren != null)
			{
				instantiatedChildren.ForEach(n =>
				{
					Destroy(n.gameObject);
				});
				// The list is set to null, so code that adds instantiated children later must
				// create it again.
				instantiatedChildren = null;
			}
		}

		protected virtual void Initialize()
		{
			if (data == null)
			{
				return;
			}


			// Components
			var cmps = data["components"] as Hashtable;
			if (cmps != null)
			{
				// The array is sized to the number of entries. Null values and unknown keys are
				// skipped and the array is then trimmed to index. For example, 3 entries with one
				// null give index 2, so the array is resized to length 2.
				components = new Component[cmps.Count];
				int index = 0;
				foreach (DictionaryEntry entry in cmps)
				{
					if (entry.Value == null)
					{
						continue;
					}

					BaseComponent component = null;
					switch (entry.Key.ToString())
					{
						// Several component kinds are also stored in meshComponent, so if data
						// holds more than one of them, the last one enumerated wins. Hashtable
						// enumeration order is not defined.
						case "mesh": component = meshComponent = gameObject.AddComponent<MeshComponent>(); break;
						case "button": component = meshComponent = buttonComponent = gameObject.AddComponent<ButtonComponent>(); break;
						case "camera": component = cameraComponent = gameObject.AddComponent<CameraComponent>(); break;
						case "frame_animation": component = meshComponent = frameAnimationComponent = gameObject.AddComponent<FrameAnimationComponent>(); break;
						case "audio": component = audioComponent = gameObject.AddComponent<AudioComponent>(); break;
						case "karaoke": component = karaokeComponent = gameObject.AddComponent<KaraokeComponent>(); break;
						case "particles": component = meshComponent = particlesComponent = gameObject.AddComponent<ParticlesComponent>(); break;
						case "tapzone": component = meshComponent = tapZoneComponent = gameObject.AddComponent<TapZoneComponent>(); break;
						case "pages_panel": component = meshComponent = gameObject.AddComponent<PagesPanelComponent>(); break;
						case "scroll": component = meshComponent = gameObject.AddComponent<ScrollComponent>(); break;
						case "scroll_button": component = gameObject.AddComponent<ScrollButtonComponent>(); break;
						case "maze_component": component = mazeComponent = gameObject.AddComponent<MazeComponent>(); break;
						case "video": component = meshComponent = gameObject.AddComponent<VideoComponent>(); break;
						case "timeline": component = gameObject.AddComponent<TimelineComponent>(); break;
						case "anchor": component = gameObject.AddComponent<AnchorComponent>(); break;
						case "ui_text": component = meshComponent = gameObject.AddComponent<UITextComponent>(); break;
						case "glow_mesh": component = meshComponent = gameObject.AddComponent<GlowMeshComponent>(); break;
						case "mask": component = maskComponent = gameObject.AddComponent<MaskComponent>(); break;
						case "spline": component = gameObject.AddComponent<SplineComponent>(); break;
						case "unity_prefab": component = meshComponent = gameObject.AddComponent<UnityPrefabComponent>(); break;
					}

					if (component != null)
					{
						// This is null when this object is not a Node, for example a Scene.
						component.node = this as Node;
						component.Initialize(entry.Value as Hashtable);
						components[index++] = component;
					}
					else
					{
						Debug.LogError("Unknown component: " + entry.Key.ToString());
					}
				}
				if (index != components.Length)
				{
					Array.Resize(ref components, index);
				}

				// Removes the "mesh" entry from the shared data table after use, so later passes
				// over this table no longer see it.
				cmps.Remove("mesh");
			}

			// Nodes
			var nodes = data["nodes"] as ArrayList;
			if (nodes != null)
			{
				children = new Node[nodes.Count];
				for (int i = 0; i < children.Length; i++)
				{
					children[i] = CreateChild<Node>(nodes[i] as Hashtable);
				}
			}
		}

		/// <summary>
		/// Walks descendants depth-first, yielding each child before its subtree;
		/// instantiatedChildren are not included. For example, children B (with child C) and D
		/// yield B, C, D.
		/// </summary>
		public IEnumerator ChildrenEnumerator()
		{
			if (children != null)
			{
				foreach (var child in children)
				{
					yield return child;
					if (child.children != null)
					{
						var e = child.ChildrenEnumerator();
						while (e.MoveNext())
						{
							yield return e.Current;
						}
					}
				}
			}
		}
	}
}
