/*
 * Turns Dispatch calls into Out relations only while active, which is set on Start or at Awake
 * when autoStart is on, and cleared by StopPlaying.
 */
namespace BookPlayer.Actions
{
	public class DispatcherAction: BaseAction
	{
		bool active;
		
		public void Dispatch()
		{
			if(active)
			{
				InvokeRelations("Out");
			}
		}

		public override void Awake()
		{
			base.Awake();

			if(autoStart)
			{
				active = true;
			}
		}
		
		public override void Start()
		{
			base.Start();
			
			active = true;
		}
		
		public override void StopPlaying()
		{	
			active = false;
			
			base.StopPlaying();
		}
	}
}
