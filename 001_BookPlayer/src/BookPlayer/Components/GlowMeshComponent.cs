using System.Collections;

namespace BookPlayer.Components
{
	/// <summary>
	/// A mesh drawn with the glow shader ("Glow" unless the data names another). Its glow,
	/// _Opacity with _Center, _Size and _Pow, stays hidden until a Glow action animates it.
	/// </summary>
	public class GlowMeshComponent : MeshComponent
	{
		public override void Initialize(Hashtable data)
		{
			if (!data.ContainsKey("shader"))
			{
				data["shader"] = "Glow";
			}
			base.Initialize(data);
			Hide();
		}

		public override void Reset()
		{
			base.Reset();
			Hide();
		}

		public void Hide()
		{
			var materials = MaterialsClone;
			if (materials == null) return;
			foreach (var material in materials)
			{
				material.SetFloat("_Opacity", 0f);
			}
		}
	}
}
