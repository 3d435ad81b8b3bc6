/*
 * Counts its own runs: Start increments and completes, Decrement decrements and completes, and
 * Reset zeroes the count and fires Reset. ConditionAction reads Value.
 */
namespace BookPlayer.Actions
{
	public class CounterAction: BaseAction
	{
		int value;

		public int Value
		{
			get { return value; }
		}

		public override void Start()
		{
			base.Start();

			value++;

			Complete();
		}

		public override void ResetAction()
		{
			value = 0;

			base.ResetAction();
		}

		public override void InvokeMethod(string name)
		{
			base.InvokeMethod(name);

			if(name == "Reset")
			{
				value = 0;

				InvokeRelations("Reset");
			}
			else if(name == "Decrement")
			{
				value--;

				Complete();
			}
		}
	}
}
