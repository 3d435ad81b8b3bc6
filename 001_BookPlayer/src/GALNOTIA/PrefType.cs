/*
 * Value kinds a preference can hold: float, string or integer.
 */
namespace GALNOTIA
{
	public enum PrefType
	{
		FLOAT,
		STRING,
		INT
	}
}
