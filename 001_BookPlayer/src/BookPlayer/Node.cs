/*
 * Adds opacity and visibility to tree nodes. A node's effective visibility is the AND of its own
 * visible flag and its ancestors' flags, and its effective opacity is the product of their
 * opacities. Changing either value recomputes these from the ancestors and pushes them to each
 * mesh component in the subtree, including instantiated children.
 */
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer
{
	public class Node : BaseBehaviour
	{
		/// <summary>
		/// Reads and writes the mesh component's value; reads 1 when there is no mesh.
		/// </summary>
		public float DefaultOpacity
		{
			get
			{
				if (meshComponent != null)
				{
					return meshComponent.DefaultOpacity;
				}
				return 1;
			}
			set
			{
				if (meshComponent != null)
				{
					meshComponent.DefaultOpacity = value;
				}
			}
		}

		protected float opacity = 1;
		public float Opacity
		{
			get
			{
				return opacity;
			}
			set
			{
				// The value is clamped to the range 0 to 1, so 1.5 becomes 1; an unchanged value
				// skips the update.
				value = Mathf.Clamp01(value);
				if (opacity != value)
				{
					opacity = value;
					UpdateVisibility();
				}
			}
		}

		protected bool visible = true;
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if (visible != value)
				{
					visible = value;
					UpdateVisibility();
				}
			}
		}

		/// <summary>
		/// Climbs parent Nodes until it reaches one that is not a Node, such as a Scene. For
		/// example, parent opacity 0.5 and grandparent 0.8 give o = 0.4, and the node's own 0.5
		/// then makes 0.2 in UpdateChildrenVisibility.
		/// </summary>
		public void UpdateVisibility()
		{
			float o = 1;
			bool v = true;
			Node node = parent as Node;
			while (node != null)
			{
				o *= node.Opacity;
				v = v && node.Visible;
				node = node.parent as Node;
			}

			UpdateChildrenVisibility(this, v, o);
		}

		/// <summary>
		/// Starts each root of the scene at visible with opacity 1.
		/// </summary>
		public static void UpdateChildrenVisibility(Scene scene)
		{
			if (scene.children != null)
			{
				foreach (Node child in scene.children)
				{
					if (child != null)
					{
						UpdateChildrenVisibility(child, true, 1);
					}
				}
			}

			if (scene.instantiatedChildren != null)
			{
				scene.instantiatedChildren.ForEach(child =>
				{
					if (child != null && child is Node)
					{
						UpdateChildrenVisibility(child as Node, true, 1);
					}
				});
			}
		}

		/// <summary>
		/// Folds the node's own flag and opacity into the inherited values before passing them to
		/// its mesh and its children.
		/// </summary>
		public static void UpdateChildrenVisibility(Node node, bool visibility, float opacity)
		{
			visibility = visibility && node.Visible;
			opacity *= node.Opacity;

			if (node.meshComponent != null)
			{
				node.meshComponent.UpdateVisibility(visibility, opacity);
			}

			if (node.children != null)
			{
				foreach (Node child in node.children)
				{
					if (child != null)
					{
						UpdateChildrenVisibility(child, visibility, opacity);
					}
				}
			}

			if (node.instantiatedChildren != null)
			{
				node.instantiatedChildren.ForEach(child =>
				{
					if (child != null && child is Node)
					{
						UpdateChildrenVisibility(child as Node, visibility, opacity);
					}
				});
			}
		}

		public override void Reset()
		{
			base.Reset();
			// Sets the fields directly and bypasses the setters, so no mesh is updated here.
			// Opacity follows visibility, so a hidden node gets 0. Callers must push the new
			// values afterwards, for example with UpdateChildrenVisibility(scene).
			visible = data.Get<bool>("visible", true);
			opacity = visible ? 1 : 0;
		}
	}
}
