using System.Collections;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Asks the store binding to open the url, then completes.
	/// </summary>
	public class OpenURL : BaseAction
	{
		string url;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);
			url = data.Get<string>("url");
		}

		public override void Start()
		{
			base.Start();
			if (!string.IsNullOrEmpty(url))
			{
				player.playerStoreBinding.OpenURL(url);
			}
			Complete();
		}
	}
}
