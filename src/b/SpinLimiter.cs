namespace b
{
  /// <summary>
  /// Seeded random source: the same seed gives the same numbers.
  /// </summary>
  public class SpinLimiter
  {
    readonly System.Random random;

    public SpinLimiter(int seed)
    {
      // Seeds n and -n give the same numbers, because System.Random uses the seed's absolute
      // value.
      random = new System.Random(seed);
    }

    /// <summary>Next number in [0,1).</summary>
    public float NextFloat()
    {
      return (float)random.NextDouble();
    }
  }
}
