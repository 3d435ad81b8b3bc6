using System;
using System.Collections;
using UnityEngine;

namespace BookPlayer.Components
{
	/// <summary>
	/// A flip-book mesh: one material a frame (the mesh data's materials), shown one at a time.
	/// Frames share the first submesh, or each has its own when the indices give one per frame.
	/// </summary>
	public class FrameAnimationComponent : MeshComponent
	{
		private int[][] frameIndices;
		private int currentFrame;

		public int TotalFrames
		{
			get { return materials != null ? materials.Length : 0; }
		}

		/// <summary>
		/// 0-based; a value out of range is clamped to the frames there are.
		/// </summary>
		public int CurrentFrame
		{
			get { return currentFrame; }
			set
			{
				currentFrame = Mathf.Clamp(value, 0, Mathf.Max(TotalFrames - 1, 0));
				ShowFrame();
			}
		}

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			KeepFrames();
		}

		public override void Initialize(MeshComponent m)
		{
			base.Initialize(m);
			var source = m as FrameAnimationComponent;
			frameIndices = source != null ? source.frameIndices : null;
			CurrentFrame = source != null ? source.currentFrame : 0;
		}

		public override void Reset()
		{
			base.Reset();
			CurrentFrame = 0;
		}

		private void KeepFrames()
		{
			if (mesh == null || materials == null || frameIndices != null) return;
			frameIndices = new int[mesh.subMeshCount][];
			for (var i = 0; i < frameIndices.Length; i++)
			{
				frameIndices[i] = mesh.GetTriangles(i);
			}
			CurrentFrame = 0;
		}

		private void ShowFrame()
		{
			if (mesh == null || meshRenderer == null || frameIndices == null || TotalFrames == 0) return;
			var frameMaterials = materialsClone != null ? materialsClone : materials;
			mesh.subMeshCount = 1;
			mesh.SetTriangles(frameIndices[Mathf.Min(currentFrame, frameIndices.Length - 1)], 0);
			meshRenderer.sharedMaterials = new[] { frameMaterials[currentFrame] };
		}

		void LateUpdate()
		{
			// Material copies made for a mask or a fade are put on the renderer whole; show the
			// current frame again.
			if (meshRenderer != null && meshRenderer.sharedMaterials.Length != 1 && TotalFrames > 1)
			{
				ShowFrame();
			}
		}
	}
}
