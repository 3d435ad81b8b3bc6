namespace BookPlayer.Actions
{
	/// <summary>
	/// Closes the open popup as completed, as the popup-complete button does.
	/// </summary>
	public class PopupCompleteAction : BaseAction
	{
		public override void Start()
		{
			base.Start();
			player.HidePopup(() => {}, true);
			Complete();
		}
	}
}
