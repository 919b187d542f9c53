/*
 * Drives one panel session over a MessageManager. The constructor sets the CRC polynomial and
 * scramble key and hooks mm's events. ConnectToPanel then queues the login plus the configuration
 * and status queries. Every reply comes back through Mm_MensajeRecibido, which acknowledges
 * panel-originated lines, pairs replies with the head of the normal queue and hands the text to
 * ProcesarTexto. Configuration replies fill Particiones, Zonas and Salidas and queue label and
 * status queries for each item, and status replies update those entries and raise events. Handlers
 * must be attached before ConnectToPanel, since the first events follow its replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TORDABEX.Ralnotix.Common.Commands;
using TORDABEX.Ralnotix.Common.Communication;
using TORDABEX.Ralnotix.Common.Definitions;
using TORDABEX.Ralnotix.Common.Events;
using TORDABEX.Ralnotix.Common.Utils;
using TORDABEX.Ralnotix.Common.Utils.LogUtilities;

namespace TORDABEX.Ralnotix.Common.Entities.Panels
{
    /// <summary>
    /// Sesión con una central de intrusión: inicia la sesión, descubre particiones, zonas y salidas
    /// con sus etiquetas, sigue sus estados y ejecuta las órdenes de IPanelIntrusion sobre un
    /// MessageManager.
    /// </summary>
    public class IntrusionPanel : IPanelIntrusion
    {
        private readonly MessageManager mm;
        private readonly string codigoAccesoRemoto;
        private readonly int puerto;
        /// <summary>
        /// Letters of the last system status reply, which EstadoSistemaRecibido compares against to
        /// raise only newly appeared technical alarms. It starts empty, so the first reply raises
        /// every alarm letter present.
        /// </summary>
        private string alarmasTecnicas = "";
        /// <summary>
        /// True only while mm.ConnectToPanel runs. A ConnectionEstablished raised during that call
        /// is ignored, so Inicializar runs once, from ConnectToPanel.
        /// </summary>
        private volatile bool conectando;

        public string Nombre { get; private set; }
        public string DireccionIP { get; private set; }
        public Constants.PanelType TipoPanel { get; private set; }
        public string LocalIP { get { return mm.localIPAddress; } }
        public int LocalPort { get { return mm.localPort; } }

        /// <summary>
        /// Keyed by the panel's own numbers. Entries are added only from configuration replies and
        /// kept across reconnections, so descriptions and statuses survive.
        /// </summary>
        public Dictionary<int, Partition> Particiones { get; } = new Dictionary<int, Partition>();
        public Dictionary<int, Zone> Zonas { get; } = new Dictionary<int, Zone>();
        public Dictionary<int, Output> Salidas { get; } = new Dictionary<int, Output>();

        /// <param name="nombre">Nombre del panel.</param>
        /// <param name="ip">Dirección IP de la central.</param>
        /// <param name="puerto">Puerto TCP de la central.</param>
        /// <param name="idPanel">Identificador de la central; es la clave del cifrado de las tramas.</param>
        /// <param name="codigoAccesoRemoto">Código con el que se inicia la sesión (RMT).</param>
        /// <param name="polinomioCRC">Polinomio del CRC-16 de las tramas.</param>
        public IntrusionPanel(string nombre, string ip, string puerto, string idPanel, string codigoAccesoRemoto, int polinomioCRC)
        {
            Nombre = nombre;
            DireccionIP = ip;
            // int.Parse throws FormatException on a non-numeric port, and UInt32.Parse below does
            // the same for idPanel, so a bad setting fails here rather than at connect time.
            this.puerto = int.Parse(puerto);
            this.codigoAccesoRemoto = codigoAccesoRemoto;
            TipoPanel = Constants.PanelType.Unknown;
            // API.PolinomioCRC is static, so from now on this value applies to the frames of every
            // panel in the process.
            API.PolinomioCRC = (ushort)polinomioCRC;

            mm = new MessageManager();
            // The panel id seeds the scramble table. If it differs from the table the panel uses,
            // scrambled replies fail the CRC check and are dropped.
            mm.InicializarScramBuf(UInt32.Parse(idPanel));
            mm.MensajeRecibido += Mm_MensajeRecibido;
            // Errors and log lines from mm are stamped with this panel's name, and errors also
            // with its IP, before being re-raised, so subscribers can tell panels apart.
            mm.ErrorOcurrido += (s, e) => { e.DireccionIP = DireccionIP; e.NombreEquipo = Nombre; OnErrorOcurrido(e); };
            mm.LogMessage += (s, e) => { e.NombreEquipo = Nombre; OnLogMessage(e); };
            mm.ConnectionEstablished += Mm_ConnectionEstablished;
        }

        #region Conexión

        /// <summary>
        /// Conecta, inicia la sesión y pide la configuración y los estados; las respuestas llegan
        /// después y lanzan los eventos. Falso si no se pudo abrir el enlace (se reintenta solo).
        /// </summary>
        public bool ConnectToPanel()
        {
            conectando = true;
            bool conectado = mm.ConnectToPanel(DireccionIP, puerto);
            conectando = false;
            // Inicializar runs only when the link opens. On failure nothing is queued here, and
            // Mm_ConnectionEstablished initializes later if the link comes up.
            if (conectado) Inicializar();
            return conectado;
        }

        private void Inicializar()
        {
            // The login must come first. PanelInitialized is set only after IniciarSesion, so the
            // first session sends the unscrambled local connect and later sessions skip it.
            IniciarSesion();
            mm.PanelInitialized = true;
            // Panel type, the partition, zone and output lists, and the system status are queued
            // in that order. The list replies then queue labels and statuses for each item.
            EnviarMensaje(Conexion.Get_PanelConf(), true);
            EnviarMensaje(General.Get_PartAloc(), true);
            EnviarMensaje(General.Get_ZoneAloc(), true);
            EnviarMensaje(General.Get_UoCaloc(), true);
            EnviarMensaje(Estados.Get_SystemStatus(), true);
        }

        private void IniciarSesion()
        {
            EnviarMensaje(Conexion.Get_RemoteConnect(codigoAccesoRemoto), true);
            // Sent without scrambling, and only while the panel has never been initialized.
            if (!mm.PanelInitialized) EnviarMensaje(Conexion.CMD_LocalConnect, false);
        }

        /// <summary>
        /// Tras una reconexión MessageManager ya ha encolado LCL: se repite el inicio de sesión y se
        /// vuelven a leer los estados. Si la central no respondía al conectar, se inicializa ahora.
        /// </summary>
        private void Mm_ConnectionEstablished(object sender, EventArgs e)
        {
            // Ignored during ConnectToPanel, which runs Inicializar itself once mm reports the
            // link open.
            if (conectando) return;
            if (!mm.PanelInitialized)
            {
                Inicializar();
                return;
            }
            IniciarSesion();
            // Only statuses are re-read; the entity dictionaries keep the configuration from the
            // first session.
            LaunchGetStatus();
        }

        public void Desconectar()
        {
            EnviarMensaje(Conexion.CMD_Disconnect, true);
            // Polls every 100 ms until mm.NoMessages is true or 20 × 100 = 2000 ms have passed,
            // giving the disconnect command a chance to go out. The link is closed either way.
            DateTime limite = DateTime.Now.AddMilliseconds(Constants._MS_ENTRE_ENVIOS * 20);
            while (!mm.NoMessages && DateTime.Now < limite) Thread.Sleep(Constants._MS_ENTRE_ENVIOS);
            mm.DisconnectFromPanel();
        }

        #endregion

        #region Órdenes

        public void EnviarMensaje(string Comando, bool encriptar, int idMsg = -1)
        {
            // Normal-priority messages are the only ones that Mm_MensajeRecibido pairs with
            // replies and removes from the queue.
            mm.AddMessageToSend(MessageManager.MessagePriorities.Normal, Comando, encriptar, idMsg);
        }

        public void EnviarMensajePrioritario(string Comando, bool encriptar, int idMsg = -1)
        {
            // Used for ACKs to panel-originated lines, with the panel's id passed back as idMsg.
            mm.AddMessageToSend(MessageManager.MessagePriorities.High, Comando, encriptar, idMsg);
        }

        public void LaunchGetStatus()
        {
            EnviarMensaje(Estados.Get_SystemStatus(), true);
            // Keys are copied with ToArray, so entries added while these queries are queued do not
            // break the loops.
            foreach (int p in Particiones.Keys.ToArray()) EnviarMensaje(Estados.Get_PartitionStatus(p), true);
            foreach (int z in Zonas.Keys.ToArray()) EnviarMensaje(Estados.Get_ZoneStatus(z), true);
            foreach (int o in Salidas.Keys.ToArray()) EnviarMensaje(Estados.Get_OutputStatus(o), true);
        }

        public void AnularZona(int zona) { EnviarMensaje(Control.Get_AnularZona(zona), true); }
        public void RestablecerZona(int zona) { EnviarMensaje(Control.Get_RestablecerZona(zona), true); }
        /// <summary>
        /// Partition arming commands take TipoPanel, which stays Unknown until the panel-type reply
        /// has been processed.
        /// </summary>
        public void ArmarParticion(int particion) { EnviarMensaje(Control.Get_ArmarParticion(particion, TipoPanel), true); }
        public void ArmarParticionStay(int particion) { EnviarMensaje(Control.Get_ArmarParticionStay(particion, TipoPanel), true); }
        public void DesarmarParticion(int particion) { EnviarMensaje(Control.Get_DesarmarParticion(particion, TipoPanel), true); }
        public void ArmarTodo() { EnviarMensaje(Control.Get_ArmarPanel(), true); }
        public void ArmarTodoStay() { EnviarMensaje(Control.Get_ArmarPanelStay(), true); }
        public void DesarmarTodo() { EnviarMensaje(Control.Get_DesarmarPanel(), true); }
        public void PedirLog(int numEntradas) { EnviarMensaje(Logs.Get_QLog(numEntradas), true); }
        public void PedirLog(DateTime desde) { EnviarMensaje(Logs.Get_TLog(desde), true); }
        /// <summary>
        /// Sends this machine's local clock, read when the command is built.
        /// </summary>
        public void PonerEnHora() { EnviarMensaje(General.Set_Clock(DateTime.Now), true); }
        public void ActivarSalida(int salida) { EnviarMensaje(Control.Get_ActivarSalida(salida), true); }
        public void DesactivarSalida(int salida) { EnviarMensaje(Control.Get_DesactivarSalida(salida), true); }

        #endregion

        #region Recepción

        private void Mm_MensajeRecibido(object sender, MensajeRecibidoEventArgs e)
        {
            foreach (string linea in e.Mensaje.Split('\n'))
            {
                // Each line must start with a two-digit id. "52X" gives id 52 and text "X", while
                // lines shorter than two characters or starting like "AB" are skipped.
                if (linea.Length < 2) continue;
                int id;
                if (!int.TryParse(linea.Substring(0, 2), out id)) continue;
                string texto = linea.Substring(2);
                try
                {
                    if (id > 49)
                    {
                        // Mensaje propio de la central: se reconoce con ACK bajo su id.
                        EnviarMensajePrioritario(General.CMD_ACK, true, id);
                        ProcesarTexto(texto, null);
                    }
                    else
                    {
                        // Respuesta: retira de la cola el mensaje que la espera, si es el suyo.
                        Mensaje enviado = mm.ViewMessage(MessageManager.MessagePriorities.Normal);
                        // Only the head of the normal queue is checked. A reply whose id does not
                        // match it is still processed with no sent message attached, and nothing
                        // is removed.
                        if (enviado != null && int.Parse(enviado.Id) == id)
                            mm.DeleteMsgFromQueue(MessageManager.MessagePriorities.Normal);
                        else enviado = null;
                        ProcesarTexto(texto, enviado);
                    }
                }
                catch (Exception ex)
                {
                    // A failing line is logged with its exception, and the remaining lines of the
                    // batch are still processed.
                    LogHelper.Log(LogTarget.File, " Excepción procesando '" + linea + "' de " + DireccionIP + ": " + ex.GetType().Name + " - " + ex.Message + " | " + ex.StackTrace);
                }
            }
        }

        private void ProcesarTexto(string texto, Mensaje enviado)
        {
            // Plain ACK replies carry no data, and any queue removal has already happened in
            // Mm_MensajeRecibido.
            if (texto == General.CMD_ACK) return;
            // A rejection is 'N' plus two digits, such as "N05". The error text names the rejected
            // message only when the reply was paired with one.
            if (texto.Length == 3 && texto[0] == 'N' && char.IsDigit(texto[1]) && char.IsDigit(texto[2]))
            {
                OnErrorOcurrido(new ErrorEventArgs()
                {
                    Error = texto,
                    Descripcion = "La central rechaza " + (enviado != null ? "'" + enviado.Texto + "'" : "un mensaje"),
                    DireccionIP = DireccionIP,
                    NombreEquipo = Nombre
                });
                return;
            }

            // The text is split at the first '=', so the value may itself contain '='. Texts
            // without '=' are ignored.
            int igual = texto.IndexOf('=');
            if (igual < 0) return;
            string nombre = texto.Substring(0, igual);
            string valor = texto.Substring(igual + 1);
            int numero;

            // The chain stops at the first match, and Numero matches by prefix, so a numbered name
            // goes to the first branch whose prefix it starts with. The label branches also
            // require a known number; otherwise the name falls through to the later checks.
            if (nombre == Conexion.CMD_PanelConf)
            {
                Constants.PanelType tipo;
                // Case is ignored, and Enum.TryParse also accepts numeric text, so "1" gives
                // LightSYS. Any text it cannot parse leaves Unknown.
                TipoPanel = Enum.TryParse(valor, true, out tipo) ? tipo : Constants.PanelType.Unknown;
            }
            else if (nombre == General.CMD_PARTALOC) ConfiguracionParticionesRecibida(Lista(valor));
            else if (nombre == General.CMD_ZONEALOC) ConfiguracionZonasRecibida(Lista(valor));
            else if (nombre == General.CMD_UOCALOC) ConfiguracionSalidasRecibida(Lista(valor));
            else if (Numero(nombre, General.CMD_ZPART, out numero)) ParticionesDeZona(numero, Lista(valor));
            else if (Numero(nombre, General.CMD_PARTLABEL, out numero) && Particiones.ContainsKey(numero))
            {
                Particiones[numero].Description = valor.Trim();
                OnNombreParticionRecibido(new NuevaParticionEventArgs() { NumeroParticion = numero, Description = valor.Trim() });
            }
            else if (Numero(nombre, General.CMD_ZONELABEL, out numero) && Zonas.ContainsKey(numero))
            {
                Zonas[numero].Description = valor.Trim();
                OnNombreZonaRecibido(new NuevaZonaEventArgs() { NumeroZona = numero, Descripcion = valor.Trim() });
            }
            else if (Numero(nombre, General.CMD_OUTPUTLABEL, out numero) && Salidas.ContainsKey(numero))
            {
                Salidas[numero].Description = valor.Trim();
                // Outputs are reported by name, "O" plus three digits, so 7 gives "O007".
                OnNombreSalidaRecibido(new NuevaSalidaEventArgs() { NombreSalida = "O" + numero.ToString("D3"), Description = valor.Trim() });
            }
            else if (nombre == Estados.CMD_SYSTEM_STATUS) EstadoSistemaRecibido(valor);
            else if (Numero(nombre, Estados.CMD_PARTITION_STATUS, out numero)) EstadoParticionRecibido(numero, valor);
            else if (Numero(nombre, Estados.CMD_ZONE_STATUS, out numero)) EstadoZonaRecibido(numero, valor);
            else if (Numero(nombre, Estados.CMD_OUTPUT_STATUS, out numero)) EstadoSalidaRecibido(numero, valor);
            else if (nombre == "LOG") OnEventoLog(new EventoLogEventArgs() { evento = valor });
        }

        private static bool Numero(string nombre, string prefijo, out int numero)
        {
            // numero is 0 when the result is false. With prefix "Z", "Z12" gives 12, while "Z"
            // alone or "Z1a" fails.
            numero = 0;
            return nombre.StartsWith(prefijo) && int.TryParse(nombre.Substring(prefijo.Length), out numero);
        }

        private static List<int> Lista(string valor)
        {
            List<int> numeros = new List<int>();
            // Empty pieces and non-numbers are dropped and duplicates are kept, so " 1, ,x,3"
            // gives [1, 3].
            foreach (string parte in valor.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int n;
                if (int.TryParse(parte.Trim(), out n)) numeros.Add(n);
            }
            return numeros;
        }

        private void ConfiguracionParticionesRecibida(List<int> numeros)
        {
            // The count event comes first and counts duplicates too. Each number then gets
            // NuevaParticion, a label query and a status query.
            OnConfiguracionParticiones(new ConfiguracionParticionesEventArgs() { NumParticiones = numeros.Count });
            foreach (int p in numeros)
            {
                // Existing entries are kept, so a repeated list reply keeps earlier descriptions
                // and statuses. New entries are named "P" plus two digits, so 3 gives "P03".
                if (!Particiones.ContainsKey(p)) Particiones.Add(p, new Partition() { Name = "P" + p.ToString("D2"), Description = "" });
                OnNuevaParticion(new NuevaParticionEventArgs() { NumeroParticion = p, Description = Particiones[p].Description });
                EnviarMensaje(General.Get_PartLabel(p), true);
                EnviarMensaje(Estados.Get_PartitionStatus(p), true);
            }
        }

        private void ConfiguracionZonasRecibida(List<int> numeros)
        {
            OnConfiguracionZonas(new ConfiguracionZonasEventArgs() { NumZonas = numeros.Count });
            foreach (int z in numeros)
            {
                if (!Zonas.ContainsKey(z)) Zonas.Add(z, new Zone() { Number = z, Description = "" });
                OnNuevaZona(new NuevaZonaEventArgs() { NumeroZona = z, Descripcion = Zonas[z].Description });
                // Zone-to-partition membership is queried for each zone, and ParticionesDeZona
                // ignores partitions not yet known when the reply arrives.
                EnviarMensaje(General.Get_ZPart(z), true);
                EnviarMensaje(General.Get_ZoneLabel(z), true);
                EnviarMensaje(Estados.Get_ZoneStatus(z), true);
            }
        }

        private void ConfiguracionSalidasRecibida(List<int> numeros)
        {
            OnConfiguracionSalidas(new ConfiguracionSalidasEventArgs() { NumSalidas = numeros.Count });
            foreach (int o in numeros)
            {
                // Output entries are created without a number; here the number lives only in the
                // dictionary key and the "O" name.
                if (!Salidas.ContainsKey(o)) Salidas.Add(o, new Output() { Description = "" });
                OnNuevaSalida(new NuevaSalidaEventArgs() { NombreSalida = "O" + o.ToString("D3"), Description = Salidas[o].Description });
                EnviarMensaje(General.Get_OutputLabel(o), true);
                EnviarMensaje(Estados.Get_OutputStatus(o), true);
            }
        }

        private void ParticionesDeZona(int zona, List<int> particiones)
        {
            // The zone is removed from every partition before the listed ones get it, so each
            // reply replaces the membership. Unknown partitions are skipped.
            if (!Zonas.ContainsKey(zona)) return;
            foreach (Partition p in Particiones.Values) p.Zones.Remove(zona);
            foreach (int p in particiones)
                if (Particiones.ContainsKey(p)) Particiones[p].Zones[zona] = Zonas[zona];
        }

        private void EstadoSistemaRecibido(string letras)
        {
            // New alarms are the ALARMAS_TECNICAS letters present now but absent from the previous
            // reply, so previous "B" and now "BA" gives "A". Letters that disappear raise nothing,
            // and EstadoPanel is raised before the per-letter events.
            string nuevas = new string(letras.Where(c => CodigosEstado.ALARMAS_TECNICAS.IndexOf(c) >= 0 && alarmasTecnicas.IndexOf(c) < 0).ToArray());
            alarmasTecnicas = letras;
            OnEstadoPanel(new EstadoPanelEventArgs() { Estado = letras });
            foreach (char c in nuevas) OnAlarmaTecnica(new AlarmaTecnicaEventArgs() { charAlarmaTecnica = c });
        }

        private void EstadoParticionRecibido(int numero, string letras)
        {
            // Statuses for numbers not in the configuration are ignored. Nueva tells subscribers
            // whether the status changed, and the previous status is sent as well.
            if (!Particiones.ContainsKey(numero)) return;
            Partition particion = Particiones[numero];
            Partition.STATUS anterior = particion.Status;
            particion.Status = CodigosEstado.EstadoParticion(letras);
            OnEstadoParticiones(new EstadoParticionesEventArgs() { Particion = numero, Estado = CodigosEstado.Texto(particion.Status), Nueva = anterior != particion.Status, EstadoAnterior = anterior });
        }

        private void EstadoZonaRecibido(int numero, string letras)
        {
            if (!Zonas.ContainsKey(numero)) return;
            Zone zona = Zonas[numero];
            Zone.STATUS anterior = zona.Status;
            zona.Status = CodigosEstado.EstadoZona(letras);
            OnEstadoZonas(new EstadoZonaEventArgs() { Zona = numero, Estado = CodigosEstado.Texto(zona.Status), Nueva = anterior != zona.Status, EstadoPrevio = anterior });
        }

        private void EstadoSalidaRecibido(int numero, string valor)
        {
            if (!Salidas.ContainsKey(numero)) return;
            Output salida = Salidas[numero];
            Output.STATUS anterior = salida.Status;
            salida.Status = CodigosEstado.EstadoSalida(valor);
            // Unlike the partition and zone events, the output event carries no previous status.
            OnEstadoSalidas(new EstadoSalidaEventArgs() { Salida = numero, Estado = CodigosEstado.Texto(salida.Status), Nueva = anterior != salida.Status });
        }

        #endregion

        #region Eventos

        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public delegate void LogMessageEventHandler(object sender, LogMessageEventArgs e);
        public delegate void ConfiguracionParticionesEventHandler(object sender, ConfiguracionParticionesEventArgs e);
        public delegate void ConfiguracionZonasEventHandler(object sender, ConfiguracionZonasEventArgs e);
        public delegate void ConfiguracionSalidasEventHandler(object sender, ConfiguracionSalidasEventArgs e);
        public delegate void EstadoPanelEventHandler(object sender, EstadoPanelEventArgs e);
        public delegate void EstadoParticionesEventHandler(object sender, EstadoParticionesEventArgs e);
        public delegate void EstadoZonasEventHandler(object sender, EstadoZonaEventArgs e);
        public delegate void EstadoSalidasEventHandler(object sender, EstadoSalidaEventArgs e);
        public delegate void NuevaParticionEventHandler(object sender, NuevaParticionEventArgs e);
        public delegate void NuevaZonaEventHandler(object sender, NuevaZonaEventArgs e);
        public delegate void NuevaSalidaEventHandler(object sender, NuevaSalidaEventArgs e);
        public delegate void AlarmaTecnicaEventHandler(object sender, AlarmaTecnicaEventArgs e);
        public delegate void EventoLogEventHandler(object sender, EventoLogEventArgs e);
        /// <summary>
        /// The Nombre*Recibido events reuse the Nueva*EventArgs types and fire only when a label
        /// reply updates a known entry.
        /// </summary>
        public delegate void NombreZonaRecibidoEventHandler(object sender, NuevaZonaEventArgs e);
        public delegate void NombreParticionRecibidoEventHandler(object sender, NuevaParticionEventArgs e);
        public delegate void NombreSalidaRecibidoEventHandler(object sender, NuevaSalidaEventArgs e);

        /// <summary>
        /// These events are raised synchronously from the MessageManager callbacks, so a slow
        /// handler delays processing of the rest of the received batch.
        /// </summary>
        public event ErrorEventHandler ErrorOcurrido;
        public event LogMessageEventHandler LogMessage;
        public event ConfiguracionParticionesEventHandler ConfiguracionParticiones;
        public event ConfiguracionZonasEventHandler ConfiguracionZonas;
        public event ConfiguracionSalidasEventHandler ConfiguracionSalidas;
        public event EstadoPanelEventHandler EstadoPanel;
        public event EstadoParticionesEventHandler EstadoParticiones;
        public event EstadoZonasEventHandler EstadoZonas;
        public event EstadoSalidasEventHandler EstadoSalidas;
        public event NuevaParticionEventHandler NuevaParticion;
        public event NuevaZonaEventHandler NuevaZona;
        public event NuevaSalidaEventHandler NuevaSalida;
        public event AlarmaTecnicaEventHandler AlarmaTecnica;
        public event EventoLogEventHandler EventoLog;
        public event NombreZonaRecibidoEventHandler NombreZonaRecibido;
        public event NombreParticionRecibidoEventHandler NombreParticionRecibido;
        public event NombreSalidaRecibidoEventHandler NombreSalidaRecibido;

        /// <summary>
        /// Protected virtual so a subclass can intercept each event, and the null-conditional call
        /// makes raising with no subscribers a no-op.
        /// </summary>
        protected virtual void OnErrorOcurrido(ErrorEventArgs e) { ErrorOcurrido?.Invoke(this, e); }
        protected virtual void OnLogMessage(LogMessageEventArgs e) { LogMessage?.Invoke(this, e); }
        protected virtual void OnConfiguracionParticiones(ConfiguracionParticionesEventArgs e) { ConfiguracionParticiones?.Invoke(this, e); }
        protected virtual void OnConfiguracionZonas(ConfiguracionZonasEventArgs e) { ConfiguracionZonas?.Invoke(this, e); }
        protected virtual void OnConfiguracionSalidas(ConfiguracionSalidasEventArgs e) { ConfiguracionSalidas?.Invoke(this, e); }
        protected virtual void OnEstadoPanel(EstadoPanelEventArgs e) { EstadoPanel?.Invoke(this, e); }
        protected virtual void OnEstadoParticiones(EstadoParticionesEventArgs e) { EstadoParticiones?.Invoke(this, e); }
        protected virtual void OnEstadoZonas(EstadoZonaEventArgs e) { EstadoZonas?.Invoke(this, e); }
        protected virtual void OnEstadoSalidas(EstadoSalidaEventArgs e) { EstadoSalidas?.Invoke(this, e); }
        protected virtual void OnNuevaParticion(NuevaParticionEventArgs e) { NuevaParticion?.Invoke(this, e); }
        protected virtual void OnNuevaZona(NuevaZonaEventArgs e) { NuevaZona?.Invoke(this, e); }
        protected virtual void OnNuevaSalida(NuevaSalidaEventArgs e) { NuevaSalida?.Invoke(this, e); }
        protected virtual void OnAlarmaTecnica(AlarmaTecnicaEventArgs e) { AlarmaTecnica?.Invoke(this, e); }
        protected virtual void OnEventoLog(EventoLogEventArgs e) { EventoLog?.Invoke(this, e); }
        protected virtual void OnNombreZonaRecibido(NuevaZonaEventArgs e) { NombreZonaRecibido?.Invoke(this, e); }
        protected virtual void OnNombreParticionRecibido(NuevaParticionEventArgs e) { NombreParticionRecibido?.Invoke(this, e); }
        protected virtual void OnNombreSalidaRecibido(NuevaSalidaEventArgs e) { NombreSalidaRecibido?.Invoke(this, e); }

        #endregion
    }
}
