// Engine stand-in: AsyncOperation, done when the work behind it is finished (scene loads finish at the end of a frame).
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
