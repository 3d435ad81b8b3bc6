// Engine stand-in: AsyncOperation, done when the work behind it is finished (scene loads finish at the end of a frame).
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		internal float progressValue;
		public virtual bool isDone { get { return done; } }
		public virtual float progress { get { return done ? 1f : progressValue; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed;
		internal void Complete() { done = true; completed?.Invoke(this); }
	}
}
