using System;
using System.Text;

namespace TORDABEX.Ralnotix.Common.Utils
{
    public static class ByteUtilities
    {
        /// <summary>
        /// "4F4B" da {0x4F, 0x4B}.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Dos dígitos por byte, separados por un espacio si conEspacios.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes, bool conEspacios)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (conEspacios && sb.Length > 0) sb.Append(' ');
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
