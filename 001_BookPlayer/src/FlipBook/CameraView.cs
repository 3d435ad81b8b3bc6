/*
 * Named camera viewpoints, with None as the zero default value.
 */
namespace FlipBook
{
	public enum CameraView
	{
		None,
		Initial,
		Top,
		Front
	}
}
