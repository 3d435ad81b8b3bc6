/*
 * Contract exposing a read-only virtual render order plus two settable sorting orders.
 */
namespace BookPlayer
{
	public interface IRenderOrder
	{
		int VirtualRenderOrder { get; }
		int SortingOrder { get; set; }
		int RendererSortingOrder { get; set; }
	}
}
