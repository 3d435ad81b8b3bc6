using System.Collections;

namespace BookPlayer.Actions
{
	// Waits, from Start until it stops, for the host to call its method through Player.CallMethod,
	// then completes.
	public class MessageReceiverAction : BaseAction
	{
		public string Method { get; private set; }
		public bool Active { get; private set; }

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			Method = data.Get<string>("method");
		}

		public override void Start()
		{
			base.Start();
			Active = true;
		}

		public override void StopPlaying()
		{
			Active = false;
			base.StopPlaying();
		}

		public void Run()
		{
			Complete();
		}
	}
}
