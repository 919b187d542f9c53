/*
 * Builds panel command strings without sending anything. Each query is a command constant followed
 * by "?", and the clock setter joins the constant, "=" and a formatted time.
 */
using System;
using TORDABEX.Ralnotix.Common.Utils;

namespace TORDABEX.Ralnotix.Common.Commands
{
    /// <summary>
    /// Query and set commands for clock, allocations and labels; numbered queries append the index
    /// before "?".
    /// </summary>
    public static class General
    {
        public const string CMD_CLOCK = "CLOCK";
        public const string CMD_ACK = "ACK";
        /// <summary>
        /// The trailing "&amp;" is part of the command text, so Get_PartAloc returns
        /// "PARTALOC&amp;?"; the same holds for ZALOC&amp; and UOCALOC&amp;.
        /// </summary>
        public const string CMD_PARTALOC = "PARTALOC&";
        public const string CMD_ZONEALOC = "ZALOC&";
        public const string CMD_ZPART = "ZPART&*";
        public const string CMD_UOCALOC = "UOCALOC&";
        /// <summary>
        /// Label constants have no separator, so the index follows directly: Get_PartLabel(12)
        /// gives "PLBL12?" and Get_PartLabel(7) gives "PLBL7?", without zero padding.
        /// </summary>
        public const string CMD_PARTLABEL = "PLBL";
        public const string CMD_ZONELABEL = "ZLBL";
        public const string CMD_OUTPUTLABEL = "OLBL";

        /// <summary>
        /// Shares CMD_CLOCK with Set_Clock; only the suffix tells query from set.
        /// </summary>
        public static string Get_Clock()
        {
            return CMD_CLOCK + "?";
        }

        public static string Set_Clock(DateTime ahora)
        {
            // Format is day/month/year 24-hour, e.g. 05/03/2024 14:07, always with "/" whatever
            // the current culture's date separator.
            return CMD_CLOCK + "=" + ahora.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string Get_PartAloc()
        {
            return CMD_PARTALOC + "?";
        }

        public static string Get_ZoneAloc()
        {
            return CMD_ZONEALOC + "?";
        }

        public static string Get_ZPart(int z)
        {
            // CMD_ZPART already ends in "&*", so Get_ZPart(3) gives "ZPART&*3?".
            return CMD_ZPART + z.ToString() + "?";
        }

        public static string Get_UoCaloc()
        {
            return CMD_UOCALOC + "?";
        }

        public static string Get_PartLabel(int part)
        {
            return CMD_PARTLABEL + part.ToString() + "?";
        }

        public static string Get_ZoneLabel(int zone)
        {
            return CMD_ZONELABEL + zone.ToString() + "?";
        }

        public static string Get_OutputLabel(int output)
        {
            // Same pattern as the other labels: Get_OutputLabel(3) gives "OLBL3?".
            return CMD_OUTPUTLABEL + output.ToString() + "?";
        }
    }
}
