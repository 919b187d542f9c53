/*
 * Builds the text of connection commands: a builder appends '?' to a code to ask the panel for a
 * value, or '=' and an argument to set one. MessageManager queues CMD_LocalConnect on its own,
 * with no suffix, after a reconnect.
 */
using System;

namespace TORDABEX.Ralnotix.Common.Commands
{
    public static class Conexion
    {
        public const string CMD_RemoteID = "RID";
        public const string CMD_LocalConnect = "LCL";
        public const string CMD_RemoteConnect = "RMT";
        public const string CMD_RemotePhNumber = "CALL";
        public const string CMD_MSUnlock = "MSUNLOCK";
        public const string CMD_PanelConf = "PNLCNF";
        public const string CMD_Disconnect = "DCN";

        public static string Get_RemoteID()
        {
            return CMD_RemoteID + "?";
        }

        public static string Get_RemoteConnect(string id)
        {
            // The id is trimmed, so " 12 " gives "RMT=12"; a null id throws
            // NullReferenceException.
            return CMD_RemoteConnect + "=" + id.Trim();
        }

        public static string Get_MSUnlock()
        {
            return CMD_MSUnlock + "=000000";
        }

        public static string Get_PanelConf()
        {
            return CMD_PanelConf + "?";
        }
    }
}
