// Stand-in for a physical intrusion panel: the console program. Its lines on standard input play
// what happens at the premises.
using System;
using System.IO;

namespace RalnotixPanel
{
    public static class Program
    {
        /// <summary>
        /// RalnotixPanel.exe IP PORT PANEL_ID REMOTE_ACCESS_CODE [CONFIG_FILE]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: RalnotixPanel.exe IP PORT PANEL_ID REMOTE_ACCESS_CODE [CONFIG_FILE]");
                return 2;
            }
            string fichero = args.Length > 4 ? args[4] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panel.conf");
            CentralSimulada central = new CentralSimulada(args[0], int.Parse(args[1]), uint.Parse(args[2]), args[3], File.ReadAllText(fichero));
            central.Start();
            Console.WriteLine("Panel stand-in ({0}) listening on {1}:{2}. Lines: open z | close z | fault L | clear L | quit", central.Tipo, args[0], central.Puerto);
            string linea;
            while ((linea = Console.ReadLine()) != null && linea.Trim() != "quit")
            {
                if (linea.Trim() != "") Console.WriteLine(central.Ejecutar(linea));
            }
            central.Stop();
            return 0;
        }
    }
}
