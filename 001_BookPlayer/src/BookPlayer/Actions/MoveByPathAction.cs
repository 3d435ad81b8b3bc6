using System.Collections;
using BookPlayer.Components;
using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Moves the target nodes at an even speed along the spline of the first target over the
	/// action's time, turned along the path when local; completes at the end unless looping.
	/// </summary>
	public class MoveByPathAction : BaseAction
	{
		bool loop;
		bool pingPong;
		bool local;
		SplineComponent spline;
		Tween.Base tween;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			loop = data.Get<bool>("loop", false);
			pingPong = data.Get<bool>("ping_pong", false);
			local = data.Get<bool>("local", false);
		}

		public override void Start()
		{
			StopPlaying();
			base.Start();
			spline = targetNode == null ? null : targetNode.GetComponent<SplineComponent>();
			if (spline == null || targetNodes.Length == 0)
			{
				Complete();
				return;
			}
			tween = Tween.Value(time, 0).From(0).To(1).OnUpdate((float f) => {
				// The last point is index (n - 1) / n; LengthToIndex past it gives 1, the first point.
				var index = Mathf.Min(spline.LengthToIndex(f * spline.totalLength), (spline.points.Length - 1f) / spline.points.Length);
				foreach (var node in targetNodes)
				{
					node.transform.position = spline.GetPointAt(index);
					if (local)
					{
						node.transform.rotation = spline.GetRotationAt(index, Vector3.up);
					}
				}
			}).SetLoop(loop).SetPingPong(pingPong).OnComplete(() => {
				tween = null;
				Complete();
			}).Tags(scene.tweenSceneTag).Start();
			if (scene.IsPaused)
			{
				tween.Pause();
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (tween != null)
			{
				tween.Stop();
				tween = null;
			}
		}
	}
}
