/*
 * Contract for objects that expose their Scene and an integer sorting order.
 */
namespace BookPlayer
{
	public interface IPhysicsRaycastable
	{
		Scene GetScene();
		int GetSortingOrder();
	}
}
