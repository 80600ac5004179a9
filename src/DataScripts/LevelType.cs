namespace DataScripts
{
    /// <summary>
    /// Normal is 0, so a level read from data without a type is a normal level.
    /// </summary>
    public enum LevelType
    {
        Normal,
        BonusLevel
    }
}
