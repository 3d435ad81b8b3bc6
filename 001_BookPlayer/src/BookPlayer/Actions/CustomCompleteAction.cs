/*
 * isActive is true from Start until Stop.
 */
namespace BookPlayer.Actions
{
	public class CustomCompleteAction : BaseAction
	{
		public bool isActive;

		public override void Start()
		{
			base.Start();

			isActive = true;
		}

		public override void Stop()
		{
			base.Stop();

			isActive = false;
		}
	}
}
