/*
 * Holds the command strings as compile-time constants, grouped into single-target arming and
 * bypass, all-target arming, output switching, log retrieval and time setting.
 */
using System.Timers;

namespace ZalraLia
{
    /// <summary>
    /// Const values are copied into the assemblies that use them, so changing a value needs those
    /// assemblies rebuilt.
    /// </summary>
    public static class CONSTANTS
    {
        public const string CMD_ARM = "ARM";
        public const string CMD_DISARM = "DISARM";
        public const string CMD_ARM_STAY = "ARM_STAY";
        public const string CMD_BYPASS = "BYPASS";

        public const string CMD_ARM_ALL = "ARM_ALL";
        public const string CMD_DISARM_ALL = "DISARM_ALL";
        public const string CMD_ARM_STAY_ALL = "ARM_STAY_ALL";

        public const string CMD_ACTIVATE_OUTPUT = "ACTIVATE_OUTPUT";
        public const string CMD_DEACTIVATE_OUTPUT = "DEACTIVATE_OUTPUT";

        public const string CMD_LOG_LAST = "LOG_LAST";
        public const string CMD_LOG_FROM = "LOG_FROM";

        /// <summary>
        /// The string value is SET_TIME, not the constant's name.
        /// </summary>
        public const string CMD_SYNCRONIZE = "SET_TIME";
    }
}
