// Stand-in for a physical intrusion panel (there is none here): it listens on a loopback address,
// speaks the panel protocol with TORDABEX.Ralnotix.Common's frames, answers every query from its own
// state, carries out the commands, keeps a log and sends each change of its state on its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TORDABEX.Ralnotix.Common.Communication;
using TORDABEX.Ralnotix.Common.Definitions;

namespace RalnotixPanel
{
    public class CentralSimulada
    {
        private class Zona { public string Etiqueta = ""; public List<int> Particiones = new List<int>(); public bool Abierta, Anulada, Alarma; }
        private class Particion { public string Etiqueta = ""; public char Armado = ' '; public bool Alarma; }
        private class Conexion { public TcpClient Cliente; public NetworkStream Flujo; public API Api; public bool Sesion; public volatile bool Colgar; public Thread Lector; }

        private const string FORMATO_FECHA = "dd/MM/yyyy HH:mm";
        private readonly object locker = new object();
        private readonly TcpListener listener;
        private readonly uint idPanel;
        private readonly string codigo;
        private readonly List<Conexion> conexiones = new List<Conexion>();
        private readonly SortedDictionary<int, Particion> particiones = new SortedDictionary<int, Particion>();
        private readonly SortedDictionary<int, Zona> zonas = new SortedDictionary<int, Zona>();
        private readonly SortedDictionary<int, string[]> salidas = new SortedDictionary<int, string[]>();
        private readonly List<string> log = new List<string>();
        private string alarmasTecnicas = "";
        private TimeSpan desfaseReloj = TimeSpan.Zero;
        private int siguienteId = 50;
        private volatile bool parada;

        public string Tipo { get; private set; } = "LightSYS";
        public int Puerto { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <param name="configuracion">Lines "type=T", "partition n label", "zone n p1,p2 label", "output n label".</param>
        public CentralSimulada(string ip, int puerto, uint idPanel, string codigoAccesoRemoto, string configuracion)
        {
            this.idPanel = idPanel;
            codigo = codigoAccesoRemoto;
            foreach (string linea in configuracion.Split('\n').Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")))
            {
                string[] p = linea.Split(new[] { ' ' }, linea.StartsWith("zone") ? 4 : 3);
                if (linea.StartsWith("type=")) Tipo = linea.Substring(5);
                else if (p[0] == "partition") particiones[int.Parse(p[1])] = new Particion() { Etiqueta = p.Length > 2 ? p[2] : "" };
                else if (p[0] == "zone") zonas[int.Parse(p[1])] = new Zona() { Particiones = p[2].Split(',').Select(int.Parse).ToList(), Etiqueta = p.Length > 3 ? p[3] : "" };
                else if (p[0] == "output") salidas[int.Parse(p[1])] = new[] { p.Length > 2 ? p[2] : "", CodigosEstado.SALIDA_DESACTIVADA };
                else throw new FormatException("Unknown configuration line: " + linea);
            }
            listener = new TcpListener(IPAddress.Parse(ip), puerto);
        }

        #region What the premises and tests see

        public DateTime Reloj { get { lock (locker) return DateTime.Now + desfaseReloj; } }
        public string EstadoParticion(int p) { lock (locker) return LetrasParticion(p); }
        public string EstadoZona(int z) { lock (locker) return LetrasZona(z); }
        public string EstadoSalida(int o) { lock (locker) return salidas[o][1]; }
        public List<string> Log { get { lock (locker) return log.ToList(); } }
        /// <summary>Open connections whose session is logged in.</summary>
        public int Sesiones { get { lock (locker) return conexiones.Count(c => c.Sesion); } }

        /// <summary>
        /// What happens at the premises: "open z", "close z", "fault L", "clear L" (a technical letter).
        /// </summary>
        public string Ejecutar(string linea)
        {
            string[] p = linea.Trim().Split(' ');
            lock (locker)
            {
                int z;
                if (p.Length == 2 && (p[0] == "open" || p[0] == "close") && int.TryParse(p[1], out z) && zonas.ContainsKey(z))
                {
                    Zona zona = zonas[z];
                    zona.Abierta = p[0] == "open";
                    Anotar("Zone " + z + (zona.Abierta ? " opened" : " closed"));
                    if (zona.Abierta && !zona.Anulada && zona.Particiones.Any(n => particiones[n].Armado != ' '))
                    {
                        zona.Alarma = true;
                        foreach (int n in zona.Particiones.Where(n => particiones[n].Armado != ' ')) particiones[n].Alarma = true;
                        Anotar("Alarm in zone " + z);
                    }
                    NotificarZona(z);
                    foreach (int n in zona.Particiones) NotificarParticion(n);
                    return "OK";
                }
                if (p.Length == 2 && (p[0] == "fault" || p[0] == "clear") && p[1].Length == 1 && CodigosEstado.ALARMAS_TECNICAS.Contains(p[1]))
                {
                    alarmasTecnicas = alarmasTecnicas.Replace(p[1], "") + (p[0] == "fault" ? p[1] : "");
                    Anotar("Technical " + p[1] + (p[0] == "fault" ? " fault" : " restored"));
                    Enviar(Commands_SSTT());
                    return "OK";
                }
            }
            return "Unknown line; use: open z | close z | fault L | clear L";
        }

        #endregion

        #region Link

        public void Start()
        {
            listener.Start();
            aceptador = new Thread(Aceptar) { IsBackground = true };
            aceptador.Start();
        }

        /// <summary>
        /// Stops listening and closes every connection. The threads are never blocked in a socket
        /// call: they poll and end by themselves, and the sockets are closed after them.
        /// </summary>
        public void Stop()
        {
            parada = true;
            aceptador?.Join(2000);
            Colgar();
            listener.Stop();
        }

        /// <summary>Closes the open connections, as a panel that drops the line.</summary>
        public void Colgar()
        {
            List<Conexion> abiertas;
            lock (locker) abiertas = conexiones.ToList();
            foreach (Conexion c in abiertas) c.Colgar = true;
            foreach (Conexion c in abiertas) c.Lector.Join(2000);
        }

        private Thread aceptador;

        private void Aceptar()
        {
            while (!parada)
            {
                try
                {
                    if (!listener.Pending()) { Thread.Sleep(20); continue; }
                    TcpClient cliente = listener.AcceptTcpClient();
                    API api = new API();
                    api.InicializarScramBuf(idPanel);
                    Conexion c = new Conexion() { Cliente = cliente, Flujo = cliente.GetStream(), Api = api };
                    c.Lector = new Thread(() => Leer(c)) { IsBackground = true };
                    lock (locker) conexiones.Add(c);
                    c.Lector.Start();
                }
                catch (Exception) { }
            }
        }

        private void Leer(Conexion c)
        {
            byte[] buffer = new byte[1536];
            try
            {
                int k = 1;
                while (!c.Colgar && k > 0)
                {
                    if (!c.Cliente.Client.Poll(20000, SelectMode.SelectRead)) continue;
                    if ((k = c.Flujo.Read(buffer, 0, buffer.Length)) == 0) break;
                    byte[] leidos = buffer.Take(k).ToArray();
                    bool cifrado = leidos.Length > 1 && leidos[1] == API.CIFRADO;
                    foreach (string mensaje in c.Api.BytesRecibidosToString(leidos).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int id = int.Parse(mensaje.Substring(0, 2));
                        string texto = mensaje.Substring(2);
                        if (id >= 50) continue; // ACK de un mensaje propio
                        string respuesta;
                        List<string> despues = new List<string>();
                        lock (locker) respuesta = Responder(c, texto, despues);
                        Escribir(c, respuesta, cifrado, id);
                        foreach (string d in despues) Escribir(c, d, true, NuevoId());
                    }
                }
            }
            catch (Exception) { }
            lock (locker) conexiones.Remove(c);
            c.Cliente.Close();
        }

        private void Escribir(Conexion c, string texto, bool cifrado, int id)
        {
            byte[] trama = c.Api.GenerarMensajeBytes(texto, cifrado, id);
            try
            {
                lock (c) c.Flujo.Write(trama, 0, trama.Length);
            }
            catch (Exception) { }
        }

        private int NuevoId()
        {
            lock (locker)
            {
                int id = siguienteId;
                siguienteId = siguienteId == 99 ? 50 : siguienteId + 1;
                return id;
            }
        }

        /// <summary>Sends a change of state on its own to every open session.</summary>
        private void Enviar(string texto)
        {
            foreach (Conexion c in conexiones.Where(x => x.Sesion).ToList())
                Escribir(c, texto, true, NuevoId());
        }

        #endregion

        #region Protocol

        private string Responder(Conexion c, string texto, List<string> despues)
        {
            if (texto.StartsWith("RMT="))
            {
                c.Sesion = texto.Substring(4) == codigo;
                return c.Sesion ? "ACK" : "N01";
            }
            if (texto == "LCL") return "ACK";
            if (!c.Sesion) return "N05";
            if (texto == "DCN") { c.Sesion = false; return "ACK"; }
            if (texto == "RID?") return "RID=" + idPanel;
            if (texto == "PNLCNF?") return "PNLCNF=" + Tipo;
            if (texto == "PARTALOC&?") return "PARTALOC&=" + string.Join(",", particiones.Keys);
            if (texto == "ZALOC&?") return "ZALOC&=" + string.Join(",", zonas.Keys);
            if (texto == "UOCALOC&?") return "UOCALOC&=" + string.Join(",", salidas.Keys);
            if (texto == "SSTT?") return Commands_SSTT();
            if (texto == "CLOCK?") return "CLOCK=" + (DateTime.Now + desfaseReloj).ToString(FORMATO_FECHA, CultureInfo.InvariantCulture);

            int n;
            string valor = texto.Contains("=") ? texto.Substring(texto.IndexOf('=') + 1) : null;
            string nombre = valor != null ? texto.Substring(0, texto.IndexOf('=')) : texto.TrimEnd('?');
            if (texto.EndsWith("?"))
            {
                if (Numero(nombre, "ZPART&*", out n) && zonas.ContainsKey(n)) return nombre + "=" + string.Join(",", zonas[n].Particiones);
                if (Numero(nombre, "PLBL", out n) && particiones.ContainsKey(n)) return nombre + "=" + particiones[n].Etiqueta;
                if (Numero(nombre, "ZLBL", out n) && zonas.ContainsKey(n)) return nombre + "=" + zonas[n].Etiqueta;
                if (Numero(nombre, "OLBL", out n) && salidas.ContainsKey(n)) return nombre + "=" + salidas[n][0];
                if (Numero(nombre, "PSTT", out n) && particiones.ContainsKey(n)) return nombre + "=" + LetrasParticion(n);
                if (Numero(nombre, "ZSTT", out n) && zonas.ContainsKey(n)) return nombre + "=" + LetrasZona(n);
                if (Numero(nombre, "OSTT", out n) && salidas.ContainsKey(n)) return nombre + "=" + salidas[n][1];
                return "N02";
            }

            if (nombre == "ARM" || nombre == "DISARM" || nombre == "STAY" || nombre == "ARMP" || nombre == "DISARMP" || nombre == "STAYP")
            {
                IEnumerable<int> elegidas = particiones.Keys;
                if (valor != null)
                {
                    if (!int.TryParse(valor, out n) || !particiones.ContainsKey(n)) return "N03";
                    elegidas = new[] { n };
                }
                foreach (int p in elegidas.ToList()) Armar(p, nombre.StartsWith("ARM") ? 'A' : nombre.StartsWith("STAY") ? 'S' : ' ');
                return "ACK";
            }
            if (nombre == "ZBYPAS" && int.TryParse(valor, out n) && zonas.ContainsKey(n))
            {
                zonas[n].Anulada = !zonas[n].Anulada;
                Anotar("Zone " + n + (zonas[n].Anulada ? " bypassed" : " unbypassed"));
                NotificarZona(n);
                foreach (int p in zonas[n].Particiones) NotificarParticion(p);
                return "ACK";
            }
            if (Numero(nombre, "ACTUO", out n) && salidas.ContainsKey(n) && (valor == "1" || valor == "0"))
            {
                salidas[n][1] = valor;
                Anotar("Output " + n + (valor == "1" ? " on" : " off"));
                Enviar("OSTT" + n + "=" + valor);
                return "ACK";
            }
            DateTime fecha;
            if (nombre == "CLOCK" && DateTime.TryParseExact(valor, FORMATO_FECHA, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
            {
                desfaseReloj = fecha - DateTime.Now;
                Anotar("Clock set");
                return "ACK";
            }
            if (nombre == "QLOG" && int.TryParse(valor, out n))
            {
                despues.AddRange(log.Skip(Math.Max(0, log.Count - n)).Select(l => "LOG=" + l));
                return "ACK";
            }
            if (nombre == "TLOG" && DateTime.TryParseExact(valor, FORMATO_FECHA, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
            {
                despues.AddRange(log.Where(l => DateTime.ParseExact(l.Substring(0, 16), FORMATO_FECHA, CultureInfo.InvariantCulture) >= fecha).Select(l => "LOG=" + l));
                return "ACK";
            }
            return valor == null ? "N02" : "N03";
        }

        private static bool Numero(string nombre, string prefijo, out int n)
        {
            n = 0;
            return nombre.StartsWith(prefijo) && int.TryParse(nombre.Substring(prefijo.Length), out n);
        }

        private void Armar(int p, char armado)
        {
            Particion particion = particiones[p];
            particion.Armado = armado;
            if (armado == ' ')
            {
                particion.Alarma = false;
                foreach (Zona z in zonas.Values.Where(z => z.Particiones.Contains(p))) z.Alarma = false;
            }
            Anotar("Partition " + p + (armado == 'A' ? " armed" : armado == 'S' ? " armed stay" : " disarmed"));
            NotificarParticion(p);
            foreach (var z in zonas.Where(z => z.Value.Particiones.Contains(p))) NotificarZona(z.Key);
        }

        private void Anotar(string texto)
        {
            log.Add((DateTime.Now + desfaseReloj).ToString(FORMATO_FECHA + ":ss", CultureInfo.InvariantCulture) + " " + texto);
        }

        private string Commands_SSTT() { return "SSTT=" + alarmasTecnicas; }
        private void NotificarZona(int z) { Enviar("ZSTT" + z + "=" + LetrasZona(z)); }
        private void NotificarParticion(int p) { Enviar("PSTT" + p + "=" + LetrasParticion(p)); }

        private string LetrasZona(int z)
        {
            Zona zona = zonas[z];
            string letras = "";
            if (zona.Abierta) letras += CodigosEstado.ZONA_ABIERTA;
            if (zona.Particiones.Any(p => particiones[p].Armado != ' ')) letras += CodigosEstado.ZONA_ARMADA;
            if (zona.Alarma) letras += CodigosEstado.ZONA_ALARMA;
            if (zona.Anulada) letras += CodigosEstado.ZONA_ANULADA;
            return letras;
        }

        private string LetrasParticion(int p)
        {
            Particion particion = particiones[p];
            string letras = "";
            if (particion.Armado == 'A') letras += CodigosEstado.PARTICION_ARMADA;
            if (particion.Armado == 'S') letras += CodigosEstado.PARTICION_STAY;
            if (particion.Alarma) letras += CodigosEstado.PARTICION_ALARMA;
            if (zonas.Values.Any(z => z.Particiones.Contains(p) && z.Abierta && !z.Anulada)) letras += CodigosEstado.PARTICION_NO_PREPARADA;
            return letras;
        }

        #endregion
    }
}
