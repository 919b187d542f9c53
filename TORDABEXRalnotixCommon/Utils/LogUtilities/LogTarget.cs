namespace TORDABEX.Ralnotix.Common.Utils.LogUtilities
{
    /// <summary>
    /// Describes the way how <see cref="LogEvent"/> is recorded.
    /// </summary>
    public enum LogTarget
    {
        /// <summary>
        /// Log written to a file, with file name like <code>{0:yyyy-MM-dd}.log</code>
        /// </summary>
        File,

       
        /// <summary>
        /// Log is written to Database.
        /// </summary>
        Database,

        /// <summary>
        /// The event log.
        /// </summary>
        EventLog,


    }
}
