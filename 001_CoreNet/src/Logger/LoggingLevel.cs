namespace CoreNet.Logger
{
    /// <summary>
    /// The upper-case levels go from most to least severe; CRITICAL is first and so the default
    /// value. The other names are the ones the program logs under; Error, Warning and Warn are the
    /// same levels as ERROR and WARN.
    /// </summary>
    public enum LoggingLevel
    {
        CRITICAL,
        ERROR,
        WARN,
        DEBUG1,
        DEBUG2,
        DEBUG3,
        Info,
        Infon1,
        Infon3,
        Debug,
        Verbose,
        Stop,
        Error = ERROR,
        Warning = WARN,
        Warn = WARN
    }

   
}
