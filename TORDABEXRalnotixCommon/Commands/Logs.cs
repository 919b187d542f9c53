using System;
using TORDABEX.Ralnotix.Common.Utils;

namespace TORDABEX.Ralnotix.Common.Commands
{
    public static class Logs
    {
        public const string CMD_TLOG = "TLOG";
        public const string CMD_QLOG = "QLOG";

        public static string Get_TLog(DateTime dt)
        {
            // Asks for log entries from this time, in the same format as Set_Clock.
            return CMD_TLOG + "=" + dt.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string Get_QLog(int q)
        {
            // Asks for the last q log entries.
            return CMD_QLOG + "=" + q.ToString();
        }

    }
}
