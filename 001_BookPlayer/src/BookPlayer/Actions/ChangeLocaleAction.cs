/*
 * Sets the shared static Locale to this action's locale when started and then completes at once,
 * while Initialize and ResetAction set it back to null.
 */
using System.Collections;

namespace BookPlayer.Actions
{
	public class ChangeLocaleAction : BaseAction {
		public static string Locale
		{
			get;
			set;
		}

		string locale;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			Locale = null;

			locale = data.Get<string>("locale");
		}
		
		public override void ResetAction()
		{
			base.ResetAction();
			
			Locale = null;
		}

		public override void Start()
		{
			base.Start();

			Locale = locale;
			Complete();
		}
	}
}
