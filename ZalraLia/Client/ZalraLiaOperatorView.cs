/*
 * Builds the Smart Client operator screen and keeps it current through messages with the Event
 * Server. Init registers a receiver for each BG_* broadcast and asks for the panel list. Choosing
 * a panel clears the per-panel state and asks for that panel's partition-zone relation and its
 * labels. Receivers update _particiones, _zonas or _log under a lock and pass redrawing to
 * EnVista, which moves it to the control's thread when needed. Buttons send commands as
 * "order|panel IP|value" once a panel is chosen, and Close unregisters each filter recorded by
 * Registrar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using TORDABEX.Core;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;
using ZalraLia.Properties;

namespace ZalraLia.Client
{
    /// <summary>
    /// Operator view of the Smart Client: the panels, and for the chosen one its partitions, zones and
    /// technical alarms with their states, the commands on them and the panel log. It asks the Event
    /// Server with SC_* messages and is kept current by its BG_* broadcasts.
    /// </summary>
    public class ZalraLiaOperatorView : ViewItemUserControl
    {
        /// <summary>
        /// Set in Init; Transmitir uses ?., so sending before Init does nothing.
        /// </summary>
        private MessageCommunication _messageCommunication;
        /// <summary>
        /// Each filter returned by RegisterCommunicationFilter, kept so Close can undo the
        /// registration.
        /// </summary>
        private readonly List<object> _filters = new List<object>();

        private readonly ListBox listBoxPaneles = new ListBox() { Name = "listBoxPaneles", Dock = DockStyle.Fill };
        private readonly ListView listViewParticiones = NuevaLista("listViewParticiones");
        private readonly ListView listViewZonas = NuevaLista("listViewZonas");
        private readonly ListBox listBoxAlarmas = new ListBox() { Name = "listBoxAlarmas", Dock = DockStyle.Fill };
        private readonly ListBox listBoxLog = new ListBox() { Name = "listBoxLog", Dock = DockStyle.Fill };
        private readonly TextBox textBoxFiltro = new TextBox() { Name = "textBoxFiltro", Width = 150 };
        /// <summary>
        /// Output number for the activate and deactivate buttons, from 1 to 999.
        /// </summary>
        private readonly NumericUpDown numSalida = new NumericUpDown() { Name = "numSalida", Minimum = 1, Maximum = 999, Width = 60 };
        /// <summary>
        /// How many of the last log entries to ask for, from 1 to 999, starting at 10.
        /// </summary>
        private readonly NumericUpDown numUltimos = new NumericUpDown() { Name = "numUltimos", Minimum = 1, Maximum = 999, Value = 10, Width = 60 };
        /// <summary>
        /// Shown as day/month/year, but the date button sends the value as yyyy-MM-dd HH:mm.
        /// </summary>
        private readonly DateTimePicker fechaDesde = new DateTimePicker() { Name = "fechaDesde", Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", Width = 130 };
        /// <summary>
        /// Log entries received since the last request; locked because the receiver adds to it
        /// while MostrarLog reads it.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        /// <summary>Label and state of each partition and zone of the chosen panel.</summary>
        private readonly SortedDictionary<int, string[]> _particiones = new SortedDictionary<int, string[]>();
        /// <summary>
        /// Guarded together with _etiquetas and _numerosConocidos by the lock on _particiones;
        /// being sorted keeps the rows in number order.
        /// </summary>
        private readonly SortedDictionary<int, string[]> _zonas = new SortedDictionary<int, string[]>();
        /// <summary>
        /// IP of the chosen panel, null until one is picked; relation, label, state and alarm
        /// messages for any other IP are dropped.
        /// </summary>
        private string _panelIP;
        /// <summary>Partition and zone labels kept until BG_RelacionZonasParticionesPanel gives the zone numbers.</summary>
        private string[] _etiquetas;
        /// <summary>
        /// Set once a relation has been handled. Labels that arrive first wait in _etiquetas, so
        /// either order of the two replies ends with the labels placed.
        /// </summary>
        private bool _numerosConocidos;

        public ZalraLiaOperatorView()
        {
            listViewParticiones.Columns.Add(strings.DIC_PARTITION, 80);
            listViewZonas.Columns.Add(strings.DIC_ZONE, 80);
            // Both lists get a number, a name and an untitled state column, matching the three
            // values Rellenar puts in each row.
            foreach (ListView lv in new[] { listViewParticiones, listViewZonas })
            {
                lv.Columns.Add(strings.LBL_NAME, 160);
                lv.Columns.Add("", 120);
            }

            // Three columns by two rows; the log group later spans the last two columns of the
            // lower row.
            TableLayoutPanel tabla = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2 };
            for (int i = 0; i < 3; i++) tabla.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
            tabla.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tabla.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));

            // Picking a panel starts ElegirPanel; picking the same one again changes nothing
            // there.
            listBoxPaneles.SelectedIndexChanged += (s, e) => ElegirPanel(listBoxPaneles.SelectedItem as string);
            tabla.Controls.Add(Grupo(strings.GBTITLE_PANELS, listBoxPaneles,
                Boton(strings.BTN_SYNC, "btnSync", () => EnviarComando(CONSTANTS.CMD_SYNCRONIZE, ""))), 0, 0);
            tabla.Controls.Add(Grupo(strings.GBTITLE_PARTITIONS, listViewParticiones,
                Boton(strings.CMD_MENU_ARM, "btnArmar", () => ComandoParticion(CONSTANTS.CMD_ARM)),
                Boton(strings.CMD_MENU_DISARM, "btnDesarmar", () => ComandoParticion(CONSTANTS.CMD_DISARM)),
                Boton(strings.CMD_MENU_ARM_PARTIALLY, "btnStay", () => ComandoParticion(CONSTANTS.CMD_ARM_STAY)),
                Boton(strings.CMD_MENU_ARM_ALL, "btnArmarTodo", () => EnviarComando(CONSTANTS.CMD_ARM_ALL, "")),
                Boton(strings.CMD_MENU_DISARM_ALL, "btnDesarmarTodo", () => EnviarComando(CONSTANTS.CMD_DISARM_ALL, "")),
                Boton(strings.CMD_MENU_ARM_PARTIALLY + " (" + strings.GBTITLE_PANELS + ")", "btnStayTodo", () => EnviarComando(CONSTANTS.CMD_ARM_STAY_ALL, ""))), 1, 0);
            tabla.Controls.Add(Grupo(strings.GBTITLE_ZONES, listViewZonas,
                Boton(strings.CMD_MENU_BYPASS + "/" + strings.CMD_MENU_UNBYPASS, "btnAnular", () => { int z = Seleccionado(listViewZonas); if (z > 0) EnviarComando(CONSTANTS.CMD_BYPASS, z.ToString()); })), 2, 0);
            tabla.Controls.Add(Grupo(strings.GBTITLE_TECHNICAL_ALARMS, listBoxAlarmas,
                new Label() { Text = strings.LBL_OUTPUT_ID, AutoSize = true }, numSalida,
                Boton(strings.CMD_MENU_ACTIVATE, "btnActivar", () => EnviarComando(CONSTANTS.CMD_ACTIVATE_OUTPUT, numSalida.Value.ToString())),
                Boton(strings.CMD_MENU_DEACTIVATE, "btnDesactivar", () => EnviarComando(CONSTANTS.CMD_DEACTIVATE_OUTPUT, numSalida.Value.ToString()))), 0, 1);
            // Both log buttons go through PedirLog, so each one empties the list first; one sends
            // the numUltimos count, the other the picker's time.
            GroupBox log = Grupo(strings.GBTITLE_EVENTS_LOG, listBoxLog,
                new Label() { Text = strings.LBL_SEE_LAST, AutoSize = true }, numUltimos,
                Boton(strings.BTN_SEE, "btnVerUltimos", () => PedirLog(CONSTANTS.CMD_LOG_LAST, numUltimos.Value.ToString())),
                new Label() { Text = strings.LBL_SEE_EVENTS_FROM, AutoSize = true }, fechaDesde,
                Boton(strings.BTN_SEE, "btnVerDesde", () => PedirLog(CONSTANTS.CMD_LOG_FROM, fechaDesde.Value.ToString("yyyy-MM-dd HH:mm"))),
                new Label() { Text = strings.LBL_FILTER_LOG, AutoSize = true }, textBoxFiltro);
            // The filter only reruns MostrarLog over entries already received; nothing is sent to
            // the server.
            textBoxFiltro.TextChanged += (s, e) => MostrarLog();
            tabla.Controls.Add(log, 1, 1);
            // Placed at column 1 with a span of 2, the log takes columns 1 and 2 of the second
            // row.
            tabla.SetColumnSpan(log, 2);
            Controls.Add(tabla);
            Size = new Size(1100, 700);
        }

        private static ListView NuevaLista(string nombre)
        {
            // Details view with whole-row single selection; HideSelection false keeps the chosen
            // row marked after the list loses focus.
            return new ListView() { Name = nombre, Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        }

        private static Button Boton(string texto, string nombre, Action accion)
        {
            Button b = new Button() { Text = texto, Name = nombre, AutoSize = true };
            b.Click += (s, e) => accion();
            return b;
        }

        private static GroupBox Grupo(string titulo, Control contenido, params Control[] mandos)
        {
            GroupBox g = new GroupBox() { Text = titulo, Dock = DockStyle.Fill };
            // Buttons and inputs go in an auto-sized flow bar docked at the bottom of the group.
            FlowLayoutPanel barra = new FlowLayoutPanel() { Dock = DockStyle.Bottom, AutoSize = true };
            barra.Controls.AddRange(mandos);
            g.Controls.Add(contenido);
            g.Controls.Add(barra);
            return g;
        }

        private static int Seleccionado(ListView lista)
        {
            // Number in the first column of the selected row, or 0 when nothing is selected;
            // callers treat 0 as no choice.
            return lista.SelectedItems.Count > 0 ? int.Parse(lista.SelectedItems[0].Text) : 0;
        }

        #region Messages

        public override void Init()
        {
            // Message communication with the master site is started before Get fetches its
            // instance.
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            Registrar(ZalraLiaDefinition.BG_Paneles, BG_PanelesHandler);
            Registrar(ZalraLiaDefinition.BG_RelacionZonasParticionesPanel, BG_RelacionHandler);
            Registrar(ZalraLiaDefinition.BG_LabelsPanel, BG_LabelsHandler);
            Registrar(ZalraLiaDefinition.BG_EstadoPanel, BG_EstadoPanelHandler);
            // Partition and zone states share Estado, which differs only in the dictionary it
            // updates.
            Registrar(ZalraLiaDefinition.BG_EstadosParticionesPanel, (m, d, s) => Estado(m, _particiones));
            Registrar(ZalraLiaDefinition.BG_EstadosZonasPanel, (m, d, s) => Estado(m, _zonas));
            Registrar(ZalraLiaDefinition.BG_EventoLog, BG_EventoLogHandler);
            // The request goes out after every receiver is registered, so a BG_Paneles answer
            // already has its handler.
            Transmitir(ZalraLiaDefinition.SC_PedirDatosPaneles, "");
        }

        public override void Close()
        {
            // The loop is empty if no filter was registered.
            foreach (object f in _filters) _messageCommunication.UnRegisterCommunicationFilter(f);
            _filters.Clear();
        }

        private void Registrar(string id, MessageReceiver receptor)
        {
            // The returned filter object is stored because unregistering needs it.
            _filters.Add(_messageCommunication.RegisterCommunicationFilter(receptor, new CommunicationIdFilter(id)));
        }

        private void Transmitir(string id, string datos)
        {
            // Destination and sender are left null.
            _messageCommunication?.TransmitMessage(new Message(id) { Data = datos }, null, null, null);
        }

        private void EnviarComando(string orden, string valor)
        {
            if (_panelIP == null) return;
            Globals.LogIt(false, GetType().Name, "SC_EnviarComando " + orden + "|" + _panelIP + "|" + valor, 2);
            // Example: bypassing zone 5 transmits "<CMD_BYPASS>|<panel IP>|5".
            Transmitir(ZalraLiaDefinition.SC_EnviarComando, orden + "|" + _panelIP + "|" + valor);
        }

        /// <summary>Each log request shows only its own answer.</summary>
        private void PedirLog(string orden, string valor)
        {
            if (_panelIP == null) return;
            // Cleared under the lock shared with the receiver, then shown empty before the request
            // goes out.
            lock (_log) _log.Clear();
            MostrarLog();
            EnviarComando(orden, valor);
        }

        private void ComandoParticion(string orden)
        {
            int p = Seleccionado(listViewParticiones);
            if (p > 0) EnviarComando(orden, p.ToString());
        }

        private void ElegirPanel(string ip)
        {
            // Null comes from an empty selection; the same IP again keeps its state instead of
            // clearing it.
            if (ip == null || ip == _panelIP) return;
            _panelIP = ip;
            // Cleared under the lock because receivers may write the same state; setting
            // _numerosConocidos to false makes labels wait for the new relation.
            lock (_particiones) { _particiones.Clear(); _zonas.Clear(); _etiquetas = null; _numerosConocidos = false; }
            Transmitir(ZalraLiaDefinition.SC_PedirZonasParticiones, ip);
            Transmitir(ZalraLiaDefinition.SC_PedirLabelsPanel, ip);
        }

        /// <summary>Runs on the control's thread once it has a handle.</summary>
        private void EnVista(Action accion)
        {
            // Before the handle exists, the action runs directly on the calling thread;
            // BeginInvoke queues it without waiting.
            if (IsHandleCreated && InvokeRequired) BeginInvoke(accion); else accion();
        }

        private object BG_PanelesHandler(Message message, FQID destination, FQID sender)
        {
            // Entries are split on '|' with empty ones dropped, and only the text before each
            // entry's first ';', the IP, is used.
            string[] paneles = (message.Data as string ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            EnVista(() =>
            {
                foreach (string panel in paneles)
                {
                    string ip = panel.Split(';')[0];
                    // IPs already listed are skipped, so repeated broadcasts only add new panels;
                    // none is removed.
                    if (!listBoxPaneles.Items.Contains(ip)) listBoxPaneles.Items.Add(ip);
                }
                // The first panel is chosen automatically only when nothing is selected, which
                // starts ElegirPanel through SelectedIndexChanged.
                if (listBoxPaneles.SelectedIndex < 0 && listBoxPaneles.Items.Count > 0) listBoxPaneles.SelectedIndex = 0;
            });
            return null;
        }

        /// <summary>"IP|P01;1-2|P02;3": the partitions and their zones.</summary>
        private object BG_RelacionHandler(Message message, FQID destination, FQID sender)
        {
            string[] partes = (message.Data as string ?? "").Split('|');
            if (partes[0] != _panelIP) return null;
            lock (_particiones)
            {
                // For "IP|P01;1-2|P02;3", this makes partitions 1 and 2 and zones 1, 2 and 3. Only
                // the numbers are kept, not which zone belongs to which partition.
                foreach (string parte in partes.Skip(1))
                {
                    string[] p = parte.Split(';');
                    int numero;
                    // The leading P is removed before parsing, so "P01" gives 1; a part that still
                    // fails to parse is skipped.
                    if (!int.TryParse(p[0].TrimStart('P'), out numero)) continue;
                    // Existing entries keep their label and state; new ones start as two empty
                    // strings.
                    if (!_particiones.ContainsKey(numero)) _particiones[numero] = new[] { "", "" };
                    // A part without ';' yields no zones, and empty pieces between dashes are
                    // dropped.
                    foreach (string z in (p.Length > 1 ? p[1] : "").Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries))
                        if (!_zonas.ContainsKey(int.Parse(z))) _zonas[int.Parse(z)] = new[] { "", "" };
                }
                _numerosConocidos = true;
                // Labels that arrived before the relation are placed now.
                if (_etiquetas != null) PonerEtiquetas();
            }
            EnVista(MostrarPanel);
            return null;
        }

        /// <summary>"IP|partition labels~...|zone labels~...", each in number order.</summary>
        private object BG_LabelsHandler(Message message, FQID destination, FQID sender)
        {
            string[] partes = (message.Data as string ?? "").Split('|');
            // The message needs the IP, the partition labels and the zone labels; shorter messages
            // are ignored.
            if (partes[0] != _panelIP || partes.Length < 3) return null;
            lock (_particiones)
            {
                // The whole array is kept; PonerEtiquetas reads index 1 for partitions and index 2
                // for zones.
                _etiquetas = partes;
                if (_numerosConocidos) PonerEtiquetas();
            }
            EnVista(MostrarPanel);
            return null;
        }

        private void PonerEtiquetas()
        {
            Etiquetas(_particiones, _etiquetas[1].Split('~'));
            Etiquetas(_zonas, _etiquetas[2].Split('~'));
        }

        private static void Etiquetas(SortedDictionary<int, string[]> elementos, string[] etiquetas)
        {
            // When the counts match, labels go to the existing numbers in ascending order: keys 1,
            // 4 and 7 with three labels get them on 1, 4 and 7. Otherwise the labels are numbered
            // 1, 2, 3 and on, and missing numbers get new entries.
            int[] numeros = elementos.Count == etiquetas.Length ? elementos.Keys.ToArray() : Enumerable.Range(1, etiquetas.Length).ToArray();
            for (int i = 0; i < etiquetas.Length; i++)
            {
                if (!elementos.ContainsKey(numeros[i])) elementos[numeros[i]] = new[] { "", "" };
                elementos[numeros[i]][0] = etiquetas[i];
            }
        }

        /// <summary>"IP|number|state" of a partition or a zone.</summary>
        private object Estado(Message message, SortedDictionary<int, string[]> elementos)
        {
            string[] partes = (message.Data as string ?? "").Split('|');
            int numero;
            // Dropped when the message is short, belongs to another panel, or has a number that
            // does not parse.
            if (partes.Length < 3 || partes[0] != _panelIP || !int.TryParse(partes[1], out numero)) return null;
            lock (_particiones)
            {
                // A state may arrive before the relation, so the entry is created here with an
                // empty label.
                if (!elementos.ContainsKey(numero)) elementos[numero] = new[] { "", "" };
                // Only the state slot changes; the label stays as it was.
                elementos[numero][1] = TextoEstado(partes[2]);
            }
            EnVista(MostrarPanel);
            return null;
        }

        /// <summary>
        /// READY_TO_ARM and READY map to the same text.
        /// </summary>
        private static readonly Dictionary<string, string> textosEstado = new Dictionary<string, string>
        {
            { "ARMED", strings.LBL_STATUS_ARMED }, { "ARMED_PARTIALLY", strings.LBL_STATUS_PARTIALLY_ARMED }, { "IN_ALARM", strings.LBL_STATUS_ALARM },
            { "NOT_READY", strings.LBL_STATUS_NOT_READY }, { "READY_TO_ARM", strings.LBL_STATUS_READY }, { "READY", strings.LBL_STATUS_READY },
            { "TROUBLE", strings.LBL_STATUS_TROUBLE }, { "OPEN", strings.LBL_STATUS_OPEN }, { "BYPASSED", strings.LBL_STATUS_BYPASSED },
            { "TAMPER", strings.LBL_STATUS_TAMPERED }
        };

        /// <summary>P_ARMED gives LBL_STATUS_ARMED, Z_OPEN LBL_STATUS_OPEN and so on.</summary>
        internal static string TextoEstado(string estado)
        {
            // A state of two characters or fewer is looked up as it is; an unknown key is returned
            // exactly as received, so "Z_FOO" stays "Z_FOO".
            string clave = estado.Length > 2 ? estado.Substring(2) : estado;
            return textosEstado.ContainsKey(clave) ? textosEstado[clave] : estado;
        }

        /// <summary>
        /// H and R map to the same RS485 text.
        /// </summary>
        private static readonly Dictionary<char, string> textosAlarma = new Dictionary<char, string>
        {
            { 'B', strings.DESC_ALARM_BATTERY }, { 'A', strings.DESC_ALARM_AC_SUPPLY }, { 'P', strings.DESC_ALARM_PHONE_LINE },
            { 'C', strings.DESC_ALARM_CLOCK }, { 'X', strings.DESC_ALARM_BOX_TAMPER }, { 'U', strings.DESC_ALARM_AUX },
            { 'H', strings.DESC_ALARM_RS485 }, { 'R', strings.DESC_ALARM_RS485 }, { 'E', strings.DESC_ALARM_BELL_TROUBLE },
            { 'Y', strings.DESC_ALARM_BELL_TAMPER }
        };

        /// <summary>"IP|letters|name|type": the technical alarms of the panel.</summary>
        private object BG_EstadoPanelHandler(Message message, FQID destination, FQID sender)
        {
            string[] partes = (message.Data as string ?? "").Split('|');
            if (partes.Length < 2 || partes[0] != _panelIP) return null;
            // Each letter of the second field is mapped, unknown letters are skipped, and Distinct
            // folds H and R into one line; for example, "BHR" gives the battery text and one RS485
            // text.
            string[] alarmas = partes[1].Where(c => textosAlarma.ContainsKey(c)).Select(c => textosAlarma[c]).Distinct().ToArray();
            // The list is replaced each time, so a message with no known letters clears it.
            EnVista(() => { listBoxAlarmas.Items.Clear(); listBoxAlarmas.Items.AddRange(alarmas); });
            return null;
        }

        private object BG_EventoLogHandler(Message message, FQID destination, FQID sender)
        {
            // Entries are added whatever their panel; only PedirLog empties the list.
            lock (_log) _log.Add(message.Data as string ?? "");
            EnVista(MostrarLog);
            return null;
        }

        #endregion

        private void MostrarPanel()
        {
            // Held while both lists are rebuilt, so no receiver changes the dictionaries during
            // the loops.
            lock (_particiones)
            {
                Rellenar(listViewParticiones, _particiones);
                Rellenar(listViewZonas, _zonas);
            }
        }

        private static void Rellenar(ListView lista, SortedDictionary<int, string[]> elementos)
        {
            // The selected number is read before clearing and matched again by number, so the
            // selection survives each redraw.
            int seleccionado = Seleccionado(lista);
            // BeginUpdate and EndUpdate hold back repainting until every row is added.
            lista.BeginUpdate();
            lista.Items.Clear();
            foreach (var e in elementos)
            {
                ListViewItem fila = new ListViewItem(new[] { e.Key.ToString(), e.Value[0], e.Value[1] });
                lista.Items.Add(fila);
                fila.Selected = e.Key == seleccionado;
            }
            lista.EndUpdate();
        }

        private void MostrarLog()
        {
            string filtro = textBoxFiltro.Text;
            listBoxLog.Items.Clear();
            // The filter is a case-insensitive substring match, and an empty filter keeps every
            // entry; the lock is needed because receivers add to _log.
            lock (_log) listBoxLog.Items.AddRange(_log.Where(l => filtro == "" || l.IndexOf(filtro, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(Hora).ToArray());
        }

        /// <summary>
        /// The time a log entry starts with ("dd/MM/yyyy HH:mm", with seconds when present); an entry
        /// without one sorts last, keeping its place among those.
        /// </summary>
        private static DateTime Hora(string entrada)
        {
            DateTime hora;
            // The longer format is tried first. For an entry without seconds, its first 19
            // characters run past the minutes into the following text and fail, and the
            // 16-character format then parses.
            foreach (string formato in new[] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm" })
                if (entrada.Length >= formato.Length && DateTime.TryParseExact(entrada.Substring(0, formato.Length), formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out hora))
                    return hora;
            return DateTime.MaxValue;
        }
    }
}
