// Stand-in for the engine's random numbers (UnityEngine.Random), written for this project: seeded from HostSettings.Seed so a run repeats.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng;
		static readonly object gate = new object();

		public static void InitState(int seed)
		{
			lock (gate) rng = new System.Random(seed);
		}

		static double Next()
		{
			lock (gate)
			{
				if (rng == null) rng = new System.Random(HostSettings.Seed);
				return rng.NextDouble();
			}
		}

		// max excluded
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return min + (int)(Next() * (max - min));
		}

		// max included
		public static float Range(float min, float max)
		{
			return min + (float)(Next() * (max - min));
		}
	}
}
