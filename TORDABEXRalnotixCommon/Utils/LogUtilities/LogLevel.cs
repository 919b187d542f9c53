namespace TORDABEX.Ralnotix.Common.Utils.LogUtilities
{
    /// <summary>
    /// Describes severity level of <see cref="LogEvent"/>.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Debug message.
        /// <para>Level = 0</para>
        /// </summary>
        Verbose,
        /// <summary>
        /// Debug message used under development phase.
        /// <para>Level = 1</para>
        /// </summary>
        Debug,
        /// <summary>
        /// Informative message about Application course.
        /// <para>Level = 2</para>
        /// </summary>
        Info,
        /// <summary>
        /// Warning message about minor Application problem.
        /// <para>Level = 3</para>
        /// </summary>
        Warning,
        /// <summary>
        /// Error having an impact on application function.
        /// <para>Level = 4</para>
        /// </summary>
        Error,
        /// <summary>
        /// Fatal error causing Application failure.
        /// <para>Level = 5</para>
        /// </summary>
        Fatal
    }
}
