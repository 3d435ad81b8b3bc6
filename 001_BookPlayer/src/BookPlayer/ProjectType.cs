/*
 * Enumerates the two project kinds, two-dimensional and three-dimensional, with TwoD as default.
 */
namespace BookPlayer
{
	public enum ProjectType
	{
		TwoD,
		ThreeD
	}
}
