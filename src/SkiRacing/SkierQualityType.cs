namespace SkiRacing
{
    /// <summary>
    /// The detail that the race shows its skiers in.
    /// </summary>
    public enum SkierQualityType
    {
        LOW,
        HIGH
    }
}
