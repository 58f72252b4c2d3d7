namespace CoreNet.Logger
{
    /// <summary>
    /// Levels go from most to least severe; CRITICAL is first and so the default value.
    /// </summary>
    public enum LoggingLevel
    {
        CRITICAL,
        ERROR,
        WARN,
        DEBUG1,
        DEBUG2,
        DEBUG3
    }

   
}
