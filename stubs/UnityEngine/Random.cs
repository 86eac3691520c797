// Stand-in for UnityEngine.Random: the engine's shared random number source.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_rng = new System.Random();
		static int s_seed;

		// Restarts the sequence: the same seed gives the same numbers.
		public static int seed
		{
			get { return s_seed; }
			set { s_seed = value; s_rng = new System.Random(value); }
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return s_rng.Next(0, 0x1000001) / (float)0x1000000; }
		}

		// In [min, max], both ends included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// In [min, max), max excluded; min when the two are equal.
		public static int Range(int min, int max)
		{
			if (max > min) return (int)(min + s_rng.NextInt64((long)max - min));
			if (max < min) return (int)(min - s_rng.NextInt64((long)min - max));
			return min;
		}
	}
}
