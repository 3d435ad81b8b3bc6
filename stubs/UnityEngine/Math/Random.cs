// Engine stand-in: Random, Unity's random numbers, seeded so that runs repeat exactly.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random(0);

		public static void InitState(int seed) { generator = new System.Random(seed); }

		public static float Range(float min, float max) { return min + (max - min) * (float)generator.NextDouble(); }

		// max is excluded; equal ends give min, and max < min gives max + 1 .. min.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? generator.Next(min, max) : generator.Next(max, min) + 1;
		}
	}
}
