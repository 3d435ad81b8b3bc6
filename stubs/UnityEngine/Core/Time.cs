// Engine stand-in: Time, simulated: each frame adds a fixed step, scaled by timeScale; there is no wall clock.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }

		internal static void ResetTime()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
			timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0;
		}

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
	}
}
