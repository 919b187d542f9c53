/*
 * Turns an id and a text into a framed byte message, and turns received bytes back into checked
 * messages. Sending builds id plus text, appends the separator and a CRC over those bytes,
 * optionally XORs all of it with scramBuf, then escapes control bytes between STX and ETX.
 * Receiving keeps unfinished bytes in pendiente between calls and undoes each step in reverse.
 * InicializarScramBuf has to run before any scrambled frame is built or read.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TORDABEX.Ralnotix.Common.Communication
{
    /// <summary>
    /// Construye y descompone las tramas de la central: STX, 0x11 si va cifrada, id de dos dígitos,
    /// texto, 0x17, CRC-16 en cuatro dígitos hexadecimales y ETX; bytes de control tras un DLE.
    /// </summary>
    public class API
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte DLE = 0x10;
        public const byte CIFRADO = 0x11;
        public const byte SEPARADOR = 0x17;
        private const int LONGITUD_SCRAMBUF = 255;

        /// <summary>
        /// Polinomio reflejado del CRC-16; IntrusionPanel lo fija con el valor que recibe.
        /// </summary>
        public static ushort PolinomioCRC = 0xA001;

        /// <summary>
        /// Filled by InicializarScramBuf. Codificar XORs payload byte i with entry i mod 255, so
        /// byte 256 uses entry 1.
        /// </summary>
        private readonly byte[] scramBuf = new byte[LONGITUD_SCRAMBUF];
        /// <summary>
        /// Holds bytes received but not yet part of a complete frame, and is also the lock for
        /// BytesRecibidosToString.
        /// </summary>
        private readonly List<byte> pendiente = new List<byte>();

        public void InicializarScramBuf(UInt32 key)
        {
            // A shift register kept to 16 bits: each step feeds back the XOR of bits 1, 2, 4 and
            // 15 and stores the low byte. With key 1, the first step gives v=2, so entry 0 is 2,
            // and the second gives v=5, so entry 1 is 5.
            UInt32 v = key;
            for (int i = 0; i < LONGITUD_SCRAMBUF; i++)
            {
                UInt32 bit = ((v >> 1) ^ (v >> 2) ^ (v >> 4) ^ (v >> 15)) & 1;
                v = ((v << 1) | bit) & 0xFFFF;
                scramBuf[i] = (byte)(v & 0xFF);
            }
        }

        private static ushort CalcularCRC(byte[] datos)
        {
            // Starts at 0xFFFF and shifts right, XORing the static PolinomioCRC whenever the
            // dropped bit is 1. Callers format the result as four uppercase hex digits.
            ushort crc = 0xFFFF;
            foreach (byte b in datos)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ PolinomioCRC) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private void Codificar(List<byte> payload)
        {
            // XOR is its own inverse, so the same call scrambles outgoing payloads and restores
            // received ones.
            for (int i = 0; i < payload.Count; i++)
                payload[i] ^= scramBuf[i % LONGITUD_SCRAMBUF];
        }

        public byte[] GenerarMensajeBytes(string texto, bool encriptar, int id)
        {
            List<byte> payload = new List<byte>(Encoding.UTF8.GetBytes(id.ToString("D2") + texto));
            payload.Add(SEPARADOR);
            payload.AddRange(Encoding.ASCII.GetBytes(CalcularCRC(payload.ToArray()).ToString("X4")));
            if (encriptar) Codificar(payload);

            List<byte> trama = new List<byte> { STX };
            if (encriptar) trama.Add(CIFRADO);
            // Escaping runs after scrambling, so any payload byte equal to STX, ETX or DLE gets a
            // DLE in front of it. The 0x11 flag is added before this loop and is not escaped.
            foreach (byte b in payload)
            {
                if (b == STX || b == ETX || b == DLE) trama.Add(DLE);
                trama.Add(b);
            }
            trama.Add(ETX);
            return trama.ToArray();
        }

        /// <summary>
        /// Devuelve los mensajes completos recibidos ("id" + texto), separados por '\n'; lo que
        /// queda de una trama incompleta espera a la siguiente lectura, y una trama con CRC
        /// erróneo se descarta.
        /// </summary>
        public string BytesRecibidosToString(byte[] bytes)
        {
            List<string> mensajes = new List<string>();
            lock (pendiente)
            {
                pendiente.AddRange(bytes);
                while (true)
                {
                    // Bytes before the first STX are discarded. If there is no STX at all, the
                    // whole buffer is emptied.
                    int inicio = pendiente.IndexOf(STX);
                    if (inicio < 0) { pendiente.Clear(); break; }
                    if (inicio > 0) pendiente.RemoveRange(0, inicio);

                    List<byte> payload = new List<byte>();
                    bool cifrado = false, completa = false;
                    int pos = 1;
                    if (pos < pendiente.Count && pendiente[pos] == CIFRADO) { cifrado = true; pos++; }
                    for (; pos < pendiente.Count; pos++)
                    {
                        byte b = pendiente[pos];
                        // A DLE makes the next byte literal. A DLE that is the last buffered byte
                        // leaves the frame incomplete.
                        if (b == DLE)
                        {
                            if (++pos >= pendiente.Count) break;
                            payload.Add(pendiente[pos]);
                        }
                        else if (b == ETX) { completa = true; break; }
                        else if (b == STX) break;
                        else payload.Add(b);
                    }
                    if (!completa)
                    {
                        // A bare STX inside a frame starts a new frame: the broken part is dropped
                        // and parsing restarts there. Otherwise the bytes wait for the next call.
                        if (pos < pendiente.Count && pendiente[pos] == STX) { pendiente.RemoveRange(0, pos); continue; }
                        break;
                    }
                    pendiente.RemoveRange(0, pos + 1);

                    if (cifrado) Codificar(payload);
                    int sep = payload.LastIndexOf(SEPARADOR);
                    // The frame needs at least two id bytes before the last separator and exactly
                    // four CRC digits after it. Using LastIndexOf lets the text itself contain
                    // 0x17.
                    if (sep < 2 || payload.Count - sep - 1 != 4) continue;
                    string crcRecibido = Encoding.ASCII.GetString(payload.ToArray(), sep + 1, 4);
                    if (CalcularCRC(payload.GetRange(0, sep + 1).ToArray()).ToString("X4") != crcRecibido) continue;
                    mensajes.Add(Encoding.UTF8.GetString(payload.ToArray(), 0, sep));
                }
            }
            return string.Join("\n", mensajes);
        }
    }
}
