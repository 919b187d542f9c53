/*
 * Builds status queries: each code is followed by an optional element number and then '?', with no
 * '=' between them, unlike the set commands.
 */
using TORDABEX.Ralnotix.Common.Utils;

namespace TORDABEX.Ralnotix.Common.Commands
{
    public static class Estados
    {
        public const string CMD_SYSTEM_STATUS = "SSTT";
        public const string CMD_PARTITION_STATUS = "PSTT";
        public const string CMD_ZONE_STATUS = "ZSTT";
        public const string CMD_OUTPUT_STATUS = "OSTT";

        public static string Get_SystemStatus()
        {
            return CMD_SYSTEM_STATUS + "?";
        }

        public static string Get_PartitionStatus(int p)
        {
            // Partition 3 gives "PSTT3?"; numbers are not padded, so 12 gives "PSTT12?".
            return CMD_PARTITION_STATUS + p.ToString() + "?";
        }

        public static string Get_ZoneStatus(int z)
        {
            return CMD_ZONE_STATUS + z.ToString() + "?";
        }

        public static string Get_OutputStatus(int o)
        {
            return CMD_OUTPUT_STATUS + o.ToString() + "?";
        }
    }
}
