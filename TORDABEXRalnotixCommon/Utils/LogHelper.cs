using System;
using System.IO;
using TORDABEX.Ralnotix.Common.Utils.LogUtilities;

namespace TORDABEX.Ralnotix.Common.Utils
{
    /// <summary>
    /// Escribe las trazas del enlace; el destino File es un fichero {0:yyyy-MM-dd}.log junto a la librería.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        public static void Log(LogTarget destino, string mensaje)
        {
            if (destino != LogTarget.File) return;
            try
            {
                string carpeta = Path.GetDirectoryName(typeof(LogHelper).Assembly.Location);
                string fichero = Path.Combine(carpeta, string.Format("{0:yyyy-MM-dd}.log", DateTime.Now));
                lock (locker)
                {
                    File.AppendAllText(fichero, DateTime.Now.ToString("HH:mm:ss.fff") + mensaje + Environment.NewLine);
                }
            }
            catch (Exception) { }
        }
    }
}
