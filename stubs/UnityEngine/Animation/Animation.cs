// Engine stand-in: the legacy Animation component. No scene or asset gives it clips here, so, as the engine does with an empty Animation, Play finds none and nothing plays.
namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		public bool Play(string animation) { return false; }
		public void Stop() { }
		public bool isPlaying { get { return false; } }
	}
}
