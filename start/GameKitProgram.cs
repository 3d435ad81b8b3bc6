// The start's program "gamekit <png>": the one short example of the sprite and tween kit.
namespace Start
{
	public static class GameKitProgram
	{
		public static void Build(string[] args) { }
	}
}
