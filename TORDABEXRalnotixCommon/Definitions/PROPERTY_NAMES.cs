/*
 * String keys naming device properties such as address, port and detector type; code that writes a
 * property and code that reads it must use the same constant.
 */
namespace TORDABEX.Ralnotix.Common.Definitions
{
    public static class PROPERTY_NAMES
    {
        public const string IP_ADDRESS = "IPAddress";
        public const string PORT = "Port";
        public const string ENABLED = "Enabled";
        public const string REMOTE_ACCESS_CODE = "RemoteAccessCode";
        public const string DETECTOR_TYPE = "DetectorType";
        public const string NUMBER = "Number";
    }
}
