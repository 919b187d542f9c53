using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace TORDABEX.Ralnotix.Common.Utils
{
    public static class NetworkUtilities
    {
        /// <summary>
        /// Cierto si el texto es una dirección IPv4 de cuatro octetos.
        /// </summary>
        public static bool CheckIPv4(string ip)
        {
            IPAddress direccion;
            return ip != null && ip.Split('.').Length == 4 && IPAddress.TryParse(ip, out direccion) && direccion.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// Primera dirección IPv4 de esta máquina; la de loopback si no tiene otra.
        /// </summary>
        public static string GetLocalIPAddressStr()
        {
            try
            {
                IPAddress ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ip != null) return ip.ToString();
            }
            catch (SocketException) { }
            return IPAddress.Loopback.ToString();
        }
    }
}
