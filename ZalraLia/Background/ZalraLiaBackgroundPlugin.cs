/*
 * Runs in the event server as a background plugin that keeps one IntrusionPanel object per
 * configured, enabled panel item, keyed by the panel's IP in _paneles. Client requests arrive as
 * MessageCommunication messages picked out by id; most handlers look a panel up by IP and either
 * broadcast a pipe-delimited reply or drive the panel (arm, disarm, bypass, outputs, status
 * refresh). Panel events flow the other way: they create or rename child items for partitions,
 * zones and outputs, update map icons, raise platform events and alarms, and rebroadcast states to
 * clients. Init must run first, because it creates _paneles and registers the filters whose tokens
 * Close later unregisters; configuration changes add panels under PANELS_LOCKER and drop the ones
 * no longer configured.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.ComponentModel;

using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Data;

using TORDABEX.Core;
using TORDABEX.Ralnotix.Common.Commands;
using TORDABEX.Ralnotix.Common.Entities;
using TORDABEX.Ralnotix.Common.Entities.Panels;
using TORDABEX.Ralnotix.Common.Definitions;
using TORDABEX.Ralnotix.Common.Events;
using System.Threading;
using ZalraLia.Properties;

using TORDABEX.Ralnotix.Common.Definitions.Messages;
using System.Threading.Tasks;

namespace ZalraLia.Background
{
    public class ZalraLiaBackgroundPlugin : BackgroundPlugin
    {
        /// <summary>
        /// Static lock used by both registration paths to make the "not yet in _paneles, connect,
        /// add" sequence atomic, so two overlapping configuration passes cannot both connect and
        /// add a panel with the same IP. Being static, it is shared by every instance of the
        /// plugin.
        /// </summary>
        static object PANELS_LOCKER = new object();

        /// <summary>
        /// Stays null when the licence is inactive; TransmitMessageBroadcast and Close both test
        /// it, so with no licence broadcasts are dropped and Close returns early.
        /// </summary>
        VideoOS.Platform.Messaging.MessageCommunication _messageCommunication = null;
        /// <summary>
        /// Token from RegisterReceiver for configuration-change messages; Close hands it back to
        /// UnRegisterReceiver.
        /// </summary>
        object _panelConfigChangedObject = null;

        /// <summary>
        /// Tokens returned by RegisterCommunicationFilter, one per client request id. Close needs
        /// each one to unregister its filter and sets it to null afterwards.
        /// </summary>
        object _SC_PedirDatosPanelesMsgRec = null;
        object _SC_PedirEstadoPanelMsgRec = null;
        object _SC_PedirEstadoParticionesMsgRec = null;
        object _SC_PedirEstadoZonasMsgRec = null;
        object _SC_PedirZonasParticionesMsgRec = null;
        object _SC_EnviarComandoMsgRec = null;
        object _SC_PedirLabelsMsgRec = null;

        /// <summary>
        /// Only read in Init, where its licence flag decides whether anything at all gets
        /// registered.
        /// </summary>
        readonly ZalraLiaDefinition _definition;
        /// <summary>
        /// Live panels keyed by IntrusionPanel.DireccionIP. It is created in Init only under an
        /// active licence, before any handler that reads it is registered, and it is a
        /// ConcurrentDictionary because message handlers and panel events can touch it from
        /// different threads.
        /// </summary>
        IDictionary<string, IntrusionPanel> _paneles;

        public ZalraLiaBackgroundPlugin(ZalraLiaDefinition definition)
        {
            _definition = definition;
        }

        public override Guid Id => ZalraLiaDefinition.ZalraLiaBackgroundPluginId;

        public override string Name => "ZalraLia BackgroundPlugin";

        /// <summary>
        /// Sets up everything the plugin needs, in order: the panel dictionary, the
        /// configuration-change receiver, the message channel for the master site, the seven
        /// request filters and, optionally, an immediate panel load.
        /// </summary>
        public override void Init()
        {
            Globals.LogIt(false, " > ZalraLia Background", " Entrando en Init()", 2);

            try
            {
                // With no active licence nothing is created or registered, which leaves _paneles
                // and _messageCommunication null; Close relies on that null to skip its teardown.
                if (_definition._LicenciaActiva)
                {
                    // Created before any receiver is registered, because every handler below
                    // indexes _paneles and a message could be delivered as soon as its filter
                    // exists.
                    _paneles = new ConcurrentDictionary<string, IntrusionPanel>();

                    //Registramos el cambio y carga de configuración de los paneles
                    _panelConfigChangedObject = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(PanelConfigChangedHandler), new MessageIdFilter(MessageId.Server.ConfigurationChangedIndication));
                    Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Se ha registrado PanelConfigChangeHandler como un MessageReceiver", 2);

                    // Start has to come before Get for the same server id; the instance that Get
                    // returns carries every filter registration and every later TransmitMessage
                    // call.
                    MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
                    _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);

                    // Registramos para que cuando pidan a nivel general la situación actual de los paneles podamos responderles
                    _SC_PedirDatosPanelesMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirDatosPanelesHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirDatosPaneles));

                    // The seven registrations share one pattern: a MessageReceiver bound to a
                    // private handler plus a CommunicationIdFilter on one request id from
                    // ZalraLiaDefinition. Each returned token goes into its own field so Close can
                    // unregister it.
                    _SC_PedirEstadoPanelMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirEstadoPanelHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirEstadoPanel));

                    _SC_PedirEstadoParticionesMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirEstadoParticionesHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirEstadoParticiones));

                    _SC_PedirEstadoZonasMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirEstadoZonasHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirEstadoZonas));

                    _SC_PedirZonasParticionesMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirZonasParticionesHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirZonasParticiones));

                    _SC_EnviarComandoMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_EnviarComandoHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_EnviarComando));

                    // Last registration. Right after it, when the DoStartWithoutEvent setting is
                    // on, InicializarPanelesSinEvento loads and connects the panels at once
                    // instead of waiting for the first configuration-change message.
                    _SC_PedirLabelsMsgRec = _messageCommunication.RegisterCommunicationFilter(
                        new MessageReceiver(SC_PedirLabelsPanelHandler),
                        new CommunicationIdFilter(ZalraLiaDefinition.SC_PedirLabelsPanel));

                    //Ñapa que le meto para que no pase si no se ejecuta el mensaje de configuración
                    if (Settings.Default.DoStartWithoutEvent)
                        InicializarPanelesSinEvento();
                }
                else
                {
                    Globals.LogIt(false, " > ZalraLiaBackground", "INIT: No está activa la licencia", 2);
                }
            }
            catch (Exception ex)
            {
                // Init does not rethrow: the exception is only logged, and whatever was registered
                // before the failure stays registered.
                Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", "Fallo en el Init del Background Plugin " + Environment.NewLine + ex.GetType().ToString() + " | " + ex.Message + " - " + ex.Message + Environment.NewLine + ex.StackTrace, 2);
            }
        }

        //Handlers para los mensajes recibidos del cliente
        private object SC_EnviarComandoHandler(Message message, FQID destination, FQID sender)
        {
            // Expects "orden|IP|valor", the third field optional. For example "<cmd>|<ip>|2" gives
            // orden "<cmd>", IP "<ip>", valor "2"; with only two fields valor stays empty, which
            // is enough for the whole-panel commands.
            string[] aMessage = message.Data.ToString().Split('|');
            if (aMessage.Length >= 2)
            {
                string orden = aMessage[0];
                string IP = aMessage[1];
                string valor = "";
                if (aMessage.Length > 2)
                    valor = aMessage[2];

                // A request for an IP with no live panel is ignored and gets no reply.
                if (_paneles.ContainsKey(IP))
                {
                    IntrusionPanel panel = _paneles[IP];
                    // An orden that matches no case runs nothing, but the log line after the
                    // switch is still written.
                    switch (orden)
                    {
                        case CONSTANTS.CMD_ARM:
                            // int.Parse throws on an empty or non-numeric valor, so the partition,
                            // zone, log-count and output commands need the third field. The
                            // variable i, declared here, is reused by the next two cases.
                            int i = int.Parse(valor);
                            panel.ArmarParticion(i);
                            break;
                        case CONSTANTS.CMD_ARM_STAY:
                            i = int.Parse(valor);
                            panel.ArmarParticionStay(i);
                            break;
                        case CONSTANTS.CMD_DISARM:
                            i = int.Parse(valor);
                            panel.DesarmarParticion(i);
                            break;
                        case CONSTANTS.CMD_BYPASS:
                            int zona = int.Parse(valor);
                            panel.AnularZona(zona);
                            break;
                        case CONSTANTS.CMD_ARM_ALL:
                            panel.ArmarTodo();
                            break;
                        case CONSTANTS.CMD_ARM_STAY_ALL:
                            panel.ArmarTodoStay();
                            break;
                        case CONSTANTS.CMD_DISARM_ALL:
                            panel.DesarmarTodo();
                            break;
                        case CONSTANTS.CMD_LOG_LAST:
                            int numEventos = int.Parse(valor);
                            panel.PedirLog(numEventos);
                            break;
                        case CONSTANTS.CMD_LOG_FROM:
                            // DateTime.Parse reads valor with the culture of the service process,
                            // so the sender has to format the date to match it.
                            DateTime fecha = DateTime.Parse(valor);
                            panel.PedirLog(fecha);
                            break;
                        case CONSTANTS.CMD_SYNCRONIZE:
                            panel.PonerEnHora();
                            break;
                        case CONSTANTS.CMD_ACTIVATE_OUTPUT:
                            panel.ActivarSalida(int.Parse(valor));
                            break;
                        case CONSTANTS.CMD_DEACTIVATE_OUTPUT:
                            panel.DesactivarSalida(int.Parse(valor));
                            break;
                    }
                    // Logged for every request that reached a known panel, whatever the switch did
                    // with it.
                    Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "COMANDO (" + IP + "): " + orden + "|" + valor, 2);
                }
            }

            return null;
        }

        private object SC_PedirZonasParticionesHandler(Message message, FQID destination, FQID sender)
        {
            // Data carries only the panel IP; an empty payload is ignored.
            if (message.Data.ToString() != "")
            {
                string IP = message.Data.ToString();
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Hemos recibido un PedirZonasParticiones de " + IP, 2);
                if (_paneles.ContainsKey(IP))
                {
                    string sMensaje = IP + "|";
                    IntrusionPanel panel = _paneles[IP];
                    // Expects Particiones to be indexable by every number from 1 to Count. Each
                    // partition adds "name;" and then its zone numbers joined by "-", in the order
                    // the Zones dictionary enumerates them (not sorted). Example: partition 1 "A"
                    // with zones 1 and 2, partition 2 "B" with zone 3 give "<ip>|A;1-2|B;3".
                    for (int i = 1; i <= panel.Particiones.Count; i++)
                    {
                        sMensaje += panel.Particiones[i].Name + ";";
                        Zone[]Zonas = panel.Particiones[i].Zones.Values.ToArray();
                        for (int j = 0; j < Zonas.Length; j++)
                        {
                            sMensaje += Zonas[j].Number.ToString() + "-";
                        }
                        // Drops the trailing "-" after the last zone, or the ";" when the
                        // partition has no zones, so an empty partition "A" becomes "A|".
                        sMensaje = sMensaje.Substring(0, sMensaje.Length - 1) + "|";
                    }
                    // Drops the final "|". With zero partitions the string is "<ip>|", and this
                    // leaves just "<ip>".
                    sMensaje = sMensaje.Substring(0, sMensaje.Length - 1);

                    try
                    {
                        TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_RelacionZonasParticionesPanel) { Data = sMensaje });
                    }
                    catch (MIPException ex)
                    {
                         Globals.LogIt(true, "ZonasParticiones Handler", "No se pudo enviar la relación entre zonas y particiones" + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
                    }

                    // After the mapping is sent, the panel rereads its states, so the status
                    // events that follow can be matched against zones and partitions the client
                    // already knows.
                    panel.LaunchGetStatus();
                }
            }

            return null;
        }

        private object SC_PedirLabelsPanelHandler(Message message, FQID destination, FQID sender)
        {
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "ENTRAMOS EN SC_PEDIR LABELS PANEL HANDLER()", 2);
            if (message.Data.ToString() != "")
            {
                string IP = message.Data.ToString();
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Hemos recibido un PedirLabelsPanel de " + IP, 2);
                if (_paneles.ContainsKey(IP))
                {
                    // Reply layout is "IP|partition descriptions|zone descriptions", with "~"
                    // between descriptions inside a section. Partitions are read by number from 1
                    // to Count, in the same way as the zones-and-partitions reply.
                    string sMensaje = IP + "|";
                    IntrusionPanel panel = _paneles[IP];
                    if (panel.Particiones.Count>0)
                    {
                        for (int i = 1; i <= panel.Particiones.Count; i++)
                        {
                            sMensaje += panel.Particiones[i].Description + "~";
                        }
                        // Removes the trailing "~"; this only runs when there is at least one
                        // partition, so an empty section stays empty.
                        sMensaje = sMensaje.Substring(0, sMensaje.Length - 1);
                    }
                    // The separator is added even when there are no partitions, so the zone
                    // section always starts after the second "|", e.g. "<ip>||Hall~Door".
                    sMensaje += "|";

                    if (panel.Zonas.Count > 0)
                    {
                        // Zone numbers are sorted ascending so the descriptions come out in
                        // numeric order. Example: zones 3 "Door" and 1 "Hall" give "Hall~Door".
                        int[] zonas = panel.Zonas.Keys.ToArray();
                        Array.Sort(zonas);
                        for (int j = 0; j < zonas.Length; j++)
                        {
                            sMensaje += panel.Zonas[zonas[j]].Description + "~";
                        }
                        sMensaje = sMensaje.Substring(0, sMensaje.Length - 1);
                    }

                    try
                    {
                        // Broadcast to every listener; unlike the zones-and-partitions handler,
                        // this one does not ask the panel for a status refresh.
                        TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_LabelsPanel) { Data = sMensaje });
                    }
                    catch (MIPException ex)
                    {
                        Globals.LogIt(true, "Labels handler", "Error al enviar la respuesta a la petición de las etiquetas." + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The three status handlers only differ in the label written to the log; all of them
        /// trigger the same refresh through PedirEstados.
        /// </summary>
        private object SC_PedirEstadoZonasHandler(Message message, FQID destination, FQID sender)
        {
            return PedirEstados(message, "PedirEstadoZonas");
        }

        private object SC_PedirEstadoParticionesHandler(Message message, FQID destination, FQID sender)
        {
            return PedirEstados(message, "PedirEstadoParticiones");
        }

        private object SC_PedirEstadoPanelHandler(Message message, FQID destination, FQID sender)
        {
            return PedirEstados(message, "PedirEstadoPanel");
        }

        // El panel vuelve a leer sus estados: las respuestas salen como BG_EstadoPanel, BG_EstadosParticionesPanel y BG_EstadosZonasPanel.
        private object PedirEstados(Message message, string peticion)
        {
            // The payload is a single panel IP; an empty payload or an unknown IP is ignored, and
            // the return value is null in every case.
            if (message.Data.ToString() != "")
            {
                string IP = message.Data.ToString();
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Hemos recibido un " + peticion + " de " + IP, 2);
                if (_paneles.ContainsKey(IP))
                    _paneles[IP].LaunchGetStatus();
            }

            return null;
        }

        private object SC_PedirDatosPanelesHandler(Message message, FQID destination, FQID sender)
        {
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Hemos recibido un PedirDatosPaneles (" + message.Data.ToString() + ")", 2);

            // An empty payload means all panels, any other text is read as one panel IP.
            if (message.Data.ToString() == "") // Quieren todos los paneles
            {
                try
                {
                    // The ACK goes out first, then BG_Paneles. Both go through
                    // TransmitMessageBroadcast, which starts a separate task for each, so this
                    // code does not fix the order in which they arrive.
                    TransmitMessageBroadcast(new Message(ZalraLiaDefinition.SC_PedirDatosPaneles_ACK));
                }
                catch (MIPException ex)
                {
                    Globals.LogIt(true, "DatosPaneles Handler", "No se pudo enviar el ACK" + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
                }

                string sMensaje = "";
                // A snapshot of the values, so panels added or removed by a configuration change
                // while the string is built do not disturb the loop.
                IntrusionPanel[] paneles = _paneles.Values.ToArray();
                for (var i = 0; i < paneles.Length; i++)
                {
                    // One "IP;partitions;zones;type|" entry per panel, with the panel type sent as
                    // its integer value. Two panels give, for example, "<ipA>;4;32;1|<ipB>;2;16;0"
                    // once the trailing "|" is removed.
                    sMensaje += paneles[i].DireccionIP + ";" + paneles[i].Particiones.Count.ToString() + ";" + paneles[i].Zonas.Count.ToString() + ";" + ((int)paneles[i].TipoPanel).ToString() + "|";
                }
                // With no panels the string stays empty and BG_Paneles is still broadcast with
                // empty Data.
                if (sMensaje.Length > 0)
                    sMensaje = sMensaje.Substring(0, sMensaje.Length - 1);
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Enviamos el mensaje (BG_Paneles): " + sMensaje, 2);
                try
                {
                    TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_Paneles) { Data = sMensaje });
                }
                catch (MIPException ex)
                {
                    Globals.LogIt(true, "DatosPaneles Handler", "No se pudieron enviar los datos de los paneles" + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
                }
            }
            else // quieren los datos de un panel concreto
            {
                // Single panel: the same fields without the trailing "|"; an unknown IP gets no
                // reply at all.
                string IP = message.Data.ToString();
                string sMensaje = "";
                if (_paneles.ContainsKey(IP))
                {
                    IntrusionPanel panel = _paneles[IP];
                    sMensaje = panel.DireccionIP + ";" + panel.Particiones.Count.ToString() + ";" + panel.Zonas.Count.ToString() + ";" + ((int)panel.TipoPanel).ToString();

                    Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Enviamos el mensaje (BG_Paneles): " + sMensaje, 2);
                    try
                    {
                        TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_Paneles) { Data = sMensaje });
                    }
                    catch (MIPException ex)
                    {
                        Globals.LogIt(true, "DatosPaneles Handler", "No se pudieron enviar los datos del panel" + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
                    }
                }
            }

            return null;
        }

        // Close - Para poder desregistrar filtros.
        public override void Close()
        {
            // Without a licence Init registered nothing and connected no panel.
            if (_messageCommunication == null) return;
            // The configuration receiver goes first, so no further configuration change starts
            // adding panels during teardown.
            EnvironmentManager.Instance.UnRegisterReceiver(_panelConfigChangedObject);

            // Each filter is unregistered with the token Init stored and the field is then
            // cleared.
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirDatosPanelesMsgRec);
            _SC_PedirDatosPanelesMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirEstadoPanelMsgRec);
            _SC_PedirEstadoPanelMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirEstadoParticionesMsgRec);
            _SC_PedirEstadoParticionesMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirEstadoZonasMsgRec);
            _SC_PedirEstadoZonasMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirZonasParticionesMsgRec);
            _SC_PedirZonasParticionesMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_EnviarComandoMsgRec);
            _SC_EnviarComandoMsgRec = null;
            _messageCommunication.UnRegisterCommunicationFilter(_SC_PedirLabelsMsgRec);
            _SC_PedirLabelsMsgRec = null;

            // Iterates a snapshot so entries can be removed from _paneles inside the loop. Events
            // are unhooked before Desconectar, so anything the panel raises while disconnecting no
            // longer reaches this plugin.
            IntrusionPanel[] paneles = _paneles.Values.ToArray();
            for (int i = 0; i < paneles.Length; i++)
            {
                UnhookEvents(paneles[i]);
                paneles[i].Desconectar();
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Desconectando del panel " + paneles[i].Nombre + "(" + paneles[i].DireccionIP + ")", 2);
                // Removed under DireccionIP, the same key the panel was added with.
                _paneles.Remove(paneles[i].DireccionIP);
            }
        }

        /// <summary>
        /// Chose which environments this background plugin should be active in
        /// Service - to run in the Event Server
        /// </summary>
        public override List<EnvironmentType> TargetEnvironments
        {
            get
            {
                return new List<EnvironmentType>() { EnvironmentType.Service };
            }
        }

        /// <summary>
        /// Handles configuration changes for ItemKind-ZalraLiaPanelIntrusionDefinition.ZalraLiaPanelIntrusionKind.
        /// </summary>
        /// <param name="message">Message received by all plugins.</param>
        /// <param name="dest">Destination filter. Normally empty.</param>
        /// <param name="sender">Sender filter.</param>
        /// <returns>Always null.</returns>
        private object PanelConfigChangedHandler(Message message, FQID dest, FQID sender)
        {
            // The configuration-change message goes to every plugin; only changes to
            // panel-intrusion items are acted on, and any other kind returns null at once.
            if (message.RelatedFQID.Kind == ZalraLiaDefinition.ZalraLiaPanelIntrusionKind)
            {
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", " Se ha detectado un cambio de configuración. ObjectId=" + message.RelatedFQID.ObjectId.ToString() + ". ObjectIdString='" + message.RelatedFQID.ObjectIdString + "'", 2);

                //Get all items of this Kind.
                List<Item> li = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

                // Register the paneles
                if (li.Any())
                {
                    // First pass: adds panels for enabled items that are not live yet. Second
                    // pass, further down: removes live panels whose item is gone or disabled.
                    Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "HAY ALGUN ITEM Y ENTRAMOS EN EL FOR EACH", 2);
                    foreach (Item it in li)
                    {
                        if (it.Enabled)
                        {
                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Configurando y conectando con el panel " + it.Name, 2);
                            // An item is only considered when it has both an IP and a port
                            // property and its IP is not yet in _paneles. An item whose IP is
                            // already live keeps its existing panel object, so edits to its other
                            // properties are not applied to it in this pass.
                            if (it.Properties.ContainsKey(PROPERTY_NAMES.IP_ADDRESS) && it.Properties.ContainsKey(PROPERTY_NAMES.PORT) && !_paneles.ContainsKey(it.Properties[PROPERTY_NAMES.IP_ADDRESS]))
                            {
                                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Item " + it.Name + ": hemos pasado el filtro.", 2);

                                // Name, IP, port and remote access code are trimmed; the last
                                // three arguments are passed as given.
                                IntrusionPanel panel = new IntrusionPanel(it.Name.Trim(), it.Properties[PROPERTY_NAMES.IP_ADDRESS].Trim(), it.Properties[PROPERTY_NAMES.PORT].Trim(), "9999", it.Properties[PROPERTY_NAMES.REMOTE_ACCESS_CODE].Trim(), 0xa001);
                                // Seventeen handlers are attached here; UnhookEvents detaches the
                                // same seventeen, so adding or removing an event on one side needs
                                // the same change on the other.
                                panel.ErrorOcurrido += new IntrusionPanel.ErrorEventHandler(Panel_ErrorOcurrido);
                                panel.LogMessage += new IntrusionPanel.LogMessageEventHandler(Panel_LogMessage);
                                panel.ConfiguracionParticiones += new IntrusionPanel.ConfiguracionParticionesEventHandler(Panel_ConfiguracionParticiones);
                                panel.ConfiguracionZonas += new IntrusionPanel.ConfiguracionZonasEventHandler(Panel_ConfiguracionZonas);
                                panel.ConfiguracionSalidas += new IntrusionPanel.ConfiguracionSalidasEventHandler(Panel_ConfiguracionSalidas);
                                panel.EstadoPanel += new IntrusionPanel.EstadoPanelEventHandler(Panel_EstadoPanel);
                                panel.EstadoParticiones += new IntrusionPanel.EstadoParticionesEventHandler(Panel_EstadoParticiones);
                                panel.EstadoZonas += new IntrusionPanel.EstadoZonasEventHandler(Panel_EstadoZonas);
                                panel.EstadoSalidas += new IntrusionPanel.EstadoSalidasEventHandler(Panel_EstadoSalidas);
                                panel.NuevaParticion += new IntrusionPanel.NuevaParticionEventHandler(Panel_NuevaParticion);
                                panel.NuevaZona += new IntrusionPanel.NuevaZonaEventHandler(Panel_NuevaZona);
                                panel.NuevaSalida += new IntrusionPanel.NuevaSalidaEventHandler(Panel_NuevaSalida);
                                panel.AlarmaTecnica += new IntrusionPanel.AlarmaTecnicaEventHandler(Panel_AlarmaTecnica);
                                panel.EventoLog += new IntrusionPanel.EventoLogEventHandler(Panel_EventoLog);
                                panel.NombreZonaRecibido += new IntrusionPanel.NombreZonaRecibidoEventHandler(Panel_NombreZonaRecibido);
                                panel.NombreParticionRecibido += new IntrusionPanel.NombreParticionRecibidoEventHandler(Panel_NombreParticionRecibido);
                                panel.NombreSalidaRecibido += new IntrusionPanel.NombreSalidaRecibidoEventHandler(Panel_NombreSalidaRecibido);

                                // The ContainsKey test is repeated under the lock because another
                                // pass may have added this IP since the check above; without it
                                // the Add below would throw on the duplicate key.
                                lock (PANELS_LOCKER)
                                {
                                    if (!_paneles.ContainsKey(panel.DireccionIP))
                                    {
                                        // ConnectToPanel runs while the lock is held, so a slow
                                        // connection delays any other pass waiting to register
                                        // panels.
                                        if (panel.ConnectToPanel())
                                        {
                                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", " [  OK  ] SE HA CONECTADO CON EL PANEL " + panel.DireccionIP, 2);
                                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", string.Format(" [  OK  ] IP local={0}, Puerto local={1}", panel.LocalIP, panel.LocalPort), 2);
                                        }
                                        else
                                            Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", " [ ERROR ] NO SE HA PODIDO CONECTAR CON EL PANEL " + panel.DireccionIP, 2);
                                        // The panel is added whether or not the connection
                                        // succeeded. Its IP then counts as present, and later
                                        // passes skip the item instead of building a new panel.
                                        _paneles.Add(panel.DireccionIP, panel);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Globals.LogIt(false, " > RalnotixMonitoBackground", "No hay ningún Item en Configuration.Instance.GetItemConfigurations", 2);
                }

                // Unregister the paneles
                IntrusionPanel[] panels = _paneles.Values.ToArray();
                // For each live panel, every configured item is scanned; the panel stays only if
                // some enabled item carries its IP. Example: disabling the item for a panel, or
                // changing its IP, takes the old panel out in this loop.
                for (int i = 0; i < panels.Length; i++)
                {
                    Item[] items = li.ToArray();
                    bool existeItem = false;
                    for (int j = 0; j < items.Length; j++)
                    {
                        // Keeps scanning after a match; the flag only records that at least one
                        // enabled item has this IP.
                        if (items[j].Properties[PROPERTY_NAMES.IP_ADDRESS] == panels[i].DireccionIP && items[j].Enabled)
                            existeItem = true;
                    }

                    if (!existeItem)
                    { //Quiere decir que este panel se ha eliminado de la configuración
                        // Unhook before disconnecting so that events raised during Desconectar do
                        // not reach the handlers; then wait one second before removing the entry.
                        // Every removed panel adds that second to the handler's running time, so
                        // three removals take at least three seconds.
                        UnhookEvents(panels[i]);
                        panels[i].Desconectar();
                        Thread.Sleep(1000);
                        _paneles.Remove(panels[i].DireccionIP);
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// Delegate removal compares target and method, so the new delegates built here detach the
        /// ones added at registration. The list has to stay in step with the subscriptions in both
        /// registration methods.
        /// </summary>
        private void UnhookEvents(IntrusionPanel panel)
        {
            panel.ErrorOcurrido -= new IntrusionPanel.ErrorEventHandler(Panel_ErrorOcurrido);
            panel.LogMessage -= new IntrusionPanel.LogMessageEventHandler(Panel_LogMessage);
            panel.ConfiguracionParticiones -= new IntrusionPanel.ConfiguracionParticionesEventHandler(Panel_ConfiguracionParticiones);
            panel.ConfiguracionZonas -= new IntrusionPanel.ConfiguracionZonasEventHandler(Panel_ConfiguracionZonas);
            panel.ConfiguracionSalidas -= new IntrusionPanel.ConfiguracionSalidasEventHandler(Panel_ConfiguracionSalidas);
            panel.EstadoPanel -= new IntrusionPanel.EstadoPanelEventHandler(Panel_EstadoPanel);
            panel.EstadoParticiones -= new IntrusionPanel.EstadoParticionesEventHandler(Panel_EstadoParticiones);
            panel.EstadoZonas -= new IntrusionPanel.EstadoZonasEventHandler(Panel_EstadoZonas);
            panel.EstadoSalidas -= new IntrusionPanel.EstadoSalidasEventHandler(Panel_EstadoSalidas);
            panel.NuevaParticion -= new IntrusionPanel.NuevaParticionEventHandler(Panel_NuevaParticion);
            panel.NuevaZona -= new IntrusionPanel.NuevaZonaEventHandler(Panel_NuevaZona);
            panel.NuevaSalida -= new IntrusionPanel.NuevaSalidaEventHandler(Panel_NuevaSalida);
            panel.AlarmaTecnica -= new IntrusionPanel.AlarmaTecnicaEventHandler(Panel_AlarmaTecnica);
            panel.EventoLog -= new IntrusionPanel.EventoLogEventHandler(Panel_EventoLog);
            panel.NombreZonaRecibido -= new IntrusionPanel.NombreZonaRecibidoEventHandler(Panel_NombreZonaRecibido);
            panel.NombreParticionRecibido -= new IntrusionPanel.NombreParticionRecibidoEventHandler(Panel_NombreParticionRecibido);
            panel.NombreSalidaRecibido -= new IntrusionPanel.NombreSalidaRecibidoEventHandler(Panel_NombreSalidaRecibido);
        }
        
        /// <summary>
        /// Does the same add and remove passes as PanelConfigChangedHandler, but without a
        /// triggering message or kind test. It runs synchronously from Init, so Init waits for
        /// every connection attempt and every one-second removal pause; the return value is always
        /// null.
        /// </summary>
        private object InicializarPanelesSinEvento()
        {
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", " Entramos en el evento de cambio de configuración", 2);

            //Get all items of this Kind.
            List<Item> li = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

            // Register the paneles
            if (li.Any())
            {
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "HAY ALGUN ITEM Y ENTRAMOS EN EL FOR EACH", 2);
                foreach (Item it in li)
                {
                    if (it.Enabled)
                    {
                        Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Configurando y conectando con el panel " + it.Name, 2);
                        if (it.Properties.ContainsKey(PROPERTY_NAMES.IP_ADDRESS) && it.Properties.ContainsKey(PROPERTY_NAMES.PORT) && !_paneles.ContainsKey(it.Properties[PROPERTY_NAMES.IP_ADDRESS]))
                        {
                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Item " + it.Name + ": hemos pasado el filtro.", 2);

                            IntrusionPanel panel = new IntrusionPanel(it.Name.Trim(), it.Properties[PROPERTY_NAMES.IP_ADDRESS].Trim(), it.Properties[PROPERTY_NAMES.PORT].Trim(), "9999", it.Properties[PROPERTY_NAMES.REMOTE_ACCESS_CODE].Trim(), 0xa001);
                            panel.ErrorOcurrido += new IntrusionPanel.ErrorEventHandler(Panel_ErrorOcurrido);
                            panel.LogMessage += new IntrusionPanel.LogMessageEventHandler(Panel_LogMessage);
                            panel.ConfiguracionParticiones += new IntrusionPanel.ConfiguracionParticionesEventHandler(Panel_ConfiguracionParticiones);
                            panel.ConfiguracionZonas += new IntrusionPanel.ConfiguracionZonasEventHandler(Panel_ConfiguracionZonas);
                            panel.ConfiguracionSalidas += new IntrusionPanel.ConfiguracionSalidasEventHandler(Panel_ConfiguracionSalidas);
                            panel.EstadoPanel += new IntrusionPanel.EstadoPanelEventHandler(Panel_EstadoPanel);
                            panel.EstadoParticiones += new IntrusionPanel.EstadoParticionesEventHandler(Panel_EstadoParticiones);
                            panel.EstadoZonas += new IntrusionPanel.EstadoZonasEventHandler(Panel_EstadoZonas);
                            panel.EstadoSalidas += new IntrusionPanel.EstadoSalidasEventHandler(Panel_EstadoSalidas);
                            panel.NuevaParticion += new IntrusionPanel.NuevaParticionEventHandler(Panel_NuevaParticion);
                            panel.NuevaZona += new IntrusionPanel.NuevaZonaEventHandler(Panel_NuevaZona);
                            panel.NuevaSalida += new IntrusionPanel.NuevaSalidaEventHandler(Panel_NuevaSalida);
                            panel.AlarmaTecnica += new IntrusionPanel.AlarmaTecnicaEventHandler(Panel_AlarmaTecnica);
                            panel.EventoLog += new IntrusionPanel.EventoLogEventHandler(Panel_EventoLog);
                            panel.NombreZonaRecibido += new IntrusionPanel.NombreZonaRecibidoEventHandler(Panel_NombreZonaRecibido);
                            panel.NombreParticionRecibido += new IntrusionPanel.NombreParticionRecibidoEventHandler(Panel_NombreParticionRecibido);
                            panel.NombreSalidaRecibido += new IntrusionPanel.NombreSalidaRecibidoEventHandler(Panel_NombreSalidaRecibido);

                            // Same locked check-connect-add sequence as the configuration handler,
                            // so the two cannot register one IP twice if they overlap.
                            lock (PANELS_LOCKER)
                            {
                                if (!_paneles.ContainsKey(panel.DireccionIP))
                                {
                                    if (panel.ConnectToPanel())
                                        Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", " [  OK  ] SE HA CONECTADO CON EL PANEL " + panel.DireccionIP, 2);
                                    else
                                        Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", " [ ERROR ] NO SE HA PODIDO CONECTAR CON EL PANEL " + panel.DireccionIP, 2);
                                    _paneles.Add(panel.DireccionIP, panel);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Globals.LogIt(false, " > RalnotixMonitoBackground", "No hay ningún Item en Configuration.Instance.GetItemConfigurations", 2);
            }

            // Unregister the paneles
            IntrusionPanel[] panels = _paneles.Values.ToArray();
            // Same removal rule as in the configuration handler: a live panel with no enabled item
            // for its IP is unhooked, disconnected, paused for one second and dropped from
            // _paneles.
            for (int i = 0; i < panels.Length; i++)
            {
                Item[] items = li.ToArray();
                bool existeItem = false;
                for (int j = 0; j < items.Length; j++)
                {
                    if (items[j].Properties[PROPERTY_NAMES.IP_ADDRESS] == panels[i].DireccionIP && items[j].Enabled)
                        existeItem = true;
                }

                if (!existeItem)
                { //Quiere decir que este panel se ha eliminado de la configuración
                    UnhookEvents(panels[i]);
                    panels[i].Desconectar();
                    Thread.Sleep(1000);
                    _paneles.Remove(panels[i].DireccionIP);
                }

            }
            return null;
        }

        #region "Events handlers"
        /// <summary>
        /// Forwards the panel's log entry unchanged as the Data of a BG_EventoLog broadcast.
        /// </summary>
        private void Panel_EventoLog(object sender, EventoLogEventArgs e)
        {
            try
            {
                TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_EventoLog) { Data = e.evento });
            }
            catch (MIPException ex)        
            {
                Globals.LogIt(true, "Log de eventos", "Error al reenviar el evento del log." + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Data, Environment.NewLine, ex.StackTrace), 2);
            }
        }

        /// <summary>
        /// Creates a partition child under the panel item the first time the panel reports a
        /// partition number. The parent is found by IP; the loop does not stop at a match, so with
        /// several items for one IP the last one wins.
        /// </summary>
        private void Panel_NuevaParticion(object sender, NuevaParticionEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NuevaParticion recibido", 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

            Item parentItem = null;
            foreach (Item item in configItems)
            {
                if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                    parentItem = item;
            }

            Item newItem = null;
            if (parentItem != null)
            {
                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "parentItem != null. ParentItem.FQID.ObjectId=" + parentItem.FQID.ObjectId.ToString(), 2);
                // The name is "P" plus the partition number padded to two digits; partition 3
                // gives "P03". Other methods find the item again through this prefix.
                newItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                      parentItem.FQID.ObjectId
                    , Guid.NewGuid()
                    , "P" + e.NumeroParticion.ToString("D2")
                    , FolderType.No
                    , ZalraLiaDefinition.ZalraLiaPartitionKind);

                bool existe = false;
                List<Item> hijos = parentItem.GetChildren();
                foreach (Item item in hijos)
                {
                    // Matching by prefix means an item already renamed to "P03 (Office)" still
                    // counts as existing, so no duplicate is created.
                    if (item.Name.StartsWith("P" + e.NumeroParticion.ToString("D2")))
                        existe = true;
                }

                if (newItem != null && !existe)
                {
                    try
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "newItem != null. Creando Item (SaveItemConfiguration)", 2);
                        newItem.MapIconKey = ZalraLiaDefinition.ZalraLiaPartitionKind;
                        // ZalraLiaDefinition.CheckDevicesCount decides whether the new item starts
                        // enabled; the item is saved either way.
                        newItem.Enabled = ZalraLiaDefinition.CheckDevicesCount("Partición", "");
                        Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newItem);
                    }
                    catch (Exception ex)
                    {
                        // A failed save is logged and the event otherwise ignored; it is not
                        // retried.
                        Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", " EXCEPCION " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Panel_NuevaParticion, but the child is named exactly as the panel reports
        /// the output (e.NombreSalida) and has the output kind.
        /// </summary>
        private void Panel_NuevaSalida(object sender, NuevaSalidaEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NuevaSalida recibido", 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

            Item parentItem = null;
            foreach (Item item in configItems)
            {
                if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                    parentItem = item;
            }

            Item newItem = null;
            if (parentItem != null)
            {
                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "parentItem != null. ParentItem.FQID.ObjectId=" + parentItem.FQID.ObjectId.ToString(), 2);
                // UpdateOutputMapIconKey and HandleOutputEvent find output items by the prefix "O"
                // plus three digits, and EnviarComandoPanel parses the three characters after the
                // first, so they only match when NombreSalida starts that way.
                newItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                      parentItem.FQID.ObjectId
                    , Guid.NewGuid()
                    , e.NombreSalida
                    , FolderType.No
                    , ZalraLiaDefinition.ZalraLiaOutputKind);

                bool existe = false;
                List<Item> hijos = parentItem.GetChildren();
                foreach (Item item in hijos)
                {
                    if (item.Name.StartsWith(e.NombreSalida))
                        existe = true;
                }

                if (newItem != null && !existe)
                {
                    try
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "newItem != null. Creando Item (SaveItemConfiguration)", 2);
                        // New outputs start with the unknown-output icon until the first status
                        // update sets a real one.
                        newItem.MapIconKey = Identifiers.RalnotixOutputUnknownKind;
                        newItem.Enabled = ZalraLiaDefinition.CheckDevicesCount("Salida", "");
                        Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newItem);
                    }
                    catch (Exception ex)
                    {
                        Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", " EXCEPCION " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Processing order for one zone status: a new alarm raises an event and possibly an alarm,
        /// then bypass transitions raise their events, then the map icon is updated, and last the
        /// state is broadcast to clients.
        /// </summary>
        private void Panel_EstadoZonas(object sender, EstadoZonaEventArgs e)
        {
            // Only a status that is both "Z_IN_ALARM" and flagged Nueva raises the alarm, so
            // repeated reports of the same alarm without the flag raise nothing new.
            if (e.Estado == "Z_IN_ALARM" && e.Nueva)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "ALARMA NUEVA en zona " + e.Zona.ToString(), 2);
                HandleZoneAlarm(((IntrusionPanel)sender).DireccionIP, e.Zona);
            }

            // Runs for every status report; HandleZoneStatusEvent itself works out whether a
            // bypass changed.
            HandleZoneStatusEvent((IntrusionPanel)sender, e);

            UpdateZoneMapIconKey(((IntrusionPanel)sender).DireccionIP, e.Zona, e.Estado);
            try
            {
                Message zonaMessage = new Message(ZalraLiaDefinition.BG_EstadosZonasPanel);
                // Broadcast as "IP|zone|state" with the zone number unpadded, e.g.
                // "<ip>|7|Z_IN_ALARM".
                zonaMessage.Data = ((IntrusionPanel)sender).DireccionIP + "|" + e.Zona.ToString() + "|" + e.Estado;
                TransmitMessageBroadcast(zonaMessage);
            }
            catch (MIPException ex)
            {
                Globals.LogIt(true, "Estado Zonas", "Error al enviar el estado de las zonas" + Environment.NewLine + string.Format("{0} - {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace), 2);
            }
        }

        // Control of ZONA_ANULADA and ZONA_RESTABLECIDA events:
        private void HandleZoneStatusEvent(IntrusionPanel sender, EstadoZonaEventArgs e)
        {
            try
            {
                // A zone entering "Z_BYPASSED" from any other previous state raises ZONA_ANULADA;
                // BYPASSED followed by "Z_BYPASSED" raises nothing.
                if (e.Estado == "Z_BYPASSED" && e.EstadoPrevio != Zone.STATUS.BYPASSED)
                {
                    HandleZoneEvent(sender.DireccionIP, e.Zona, Events.ZONA_ANULADA, "Bypassed ");
                }

                // The opposite change: previous BYPASSED and a new state other than "Z_BYPASSED",
                // e.g. "Z_READY", raises ZONA_RESTABLECIDA. The two conditions exclude each other,
                // so one report raises at most one of these events.
                if (e.EstadoPrevio == Zone.STATUS.BYPASSED && e.Estado != "Z_BYPASSED")
                {
                    HandleZoneEvent(sender.DireccionIP, e.Zona, Events.ZONA_RESTABLECIDA, "Unbypassed ");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the event calls is logged here, so the icon update and
                // broadcast in Panel_EstadoZonas still run.
                Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", "Excepción gestionando estado de zona: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
            }
        }

        /// <summary>
        /// Same flow as Panel_NuevaParticion for zones: the parent is found by IP, and the child is
        /// created only when no existing child name starts with the zone's key.
        /// </summary>
        private void Panel_NuevaZona(object sender, NuevaZonaEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NuevaZona recibido", 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

            Item parentItem = null;
            foreach (Item item in configItems)
            {
                if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                    parentItem = item;
            }

            Item newItem = null;
            if (parentItem != null)
            {
                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "parentItem != null. ParentItem.FQID.ObjectId=" + parentItem.FQID.ObjectId.ToString(), 2);
                // Zone names use three digits: zone 7 gives "Z007". EnviarComandoPanel and the
                // icon and alarm methods rely on this fixed width.
                newItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                      parentItem.FQID.ObjectId
                    , Guid.NewGuid()
                    , "Z" + e.NumeroZona.ToString("D3")
                    , FolderType.No
                    , ZalraLiaDefinition.ZalraLiaZoneKind);

                bool existe = false;
                List<Item> hijos = parentItem.GetChildren();
                foreach (Item item in hijos)
                {
                    if (item.Name.StartsWith("Z" + e.NumeroZona.ToString("D3")))
                        existe = true;
                }

                if (newItem != null && !existe)
                {
                    try
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "newItem != null. Creando Item (SaveItemConfiguration)", 2);
                        newItem.MapIconKey = ZalraLiaDefinition.ZalraLiaZoneKind;
                        newItem.Enabled = ZalraLiaDefinition.CheckDevicesCount("Zona", "");
                        Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newItem);
                    }
                    catch (Exception ex)
                    {
                        Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", " EXCEPCION " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                    }
                }
            }
        }
        /// <summary>
        /// Turns a technical-alarm code from the panel into a panel-level event through
        /// HandleEvent, with the panel item as source. Codes that match no case raise nothing.
        /// </summary>
        private void Panel_AlarmaTecnica(object sender, AlarmaTecnicaEventArgs e)
        {
            string DireccionIP = ((IntrusionPanel)sender).DireccionIP;
            char charAlarmaTecnica = e.charAlarmaTecnica;
            // Built as "Panel name(IP)"; HandleEvent uses it both as the event's CustomTag and
            // inside the description.
            string Mensaje = "Panel " + ((IntrusionPanel)sender).Nombre.Trim() + "(" + ((IntrusionPanel)sender).DireccionIP + ")";
            switch (charAlarmaTecnica)
            {
                case 'B':
                    HandleEvent(Events.PANEL_ALARMA_BATERIA, DireccionIP, Mensaje);
                    break;
                case 'A':
                    HandleEvent(Events.PANEL_ALARMA_ALIMENTACION, DireccionIP, Mensaje);
                    break;
                case 'P':
                    HandleEvent(Events.PANEL_ALARMA_LINEA_TELEFONICA, DireccionIP, Mensaje);
                    break;
                case 'C':
                    HandleEvent(Events.PANEL_ALARMA_RELOJ, DireccionIP, Mensaje);
                    break;
                case 'X':
                    HandleEvent(Events.PANEL_ALARMA_TAMPER_CAJA, DireccionIP, Mensaje);
                    break;
                case 'U':
                    HandleEvent(Events.PANEL_ALARMA_MODULO_AUXILIAR, DireccionIP, Mensaje);
                    break;
                // Two codes, 'H' and 'R', map to the same event.
                case 'H':
                case 'R':
                    HandleEvent(Events.PANEL_ALARMA_BUSRS485, DireccionIP, Mensaje);
                    break;
                case 'E':
                    HandleEvent(Events.PANEL_ALARMA_PROBLEMA_CAMPANA, DireccionIP, Mensaje);
                    break;
                case 'Y':
                    HandleEvent(Events.PANEL_ALARMA_TAMPER_CAMPANA, DireccionIP, Mensaje);
                    break;
            }
        }

        /// <summary>
        /// Same order as Panel_EstadoZonas: a new alarm first, then armed or disarmed transitions,
        /// then the icon, then the broadcast.
        /// </summary>
        private void Panel_EstadoParticiones(object sender, EstadoParticionesEventArgs e)
        {
            // Alarm only for a status that is "P_IN_ALARM" and flagged Nueva; HandlePartitionAlarm
            // raises an event but, unlike the zone path, no alarm.
            if (e.Estado == "P_IN_ALARM" && e.Nueva)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "ALARMA NUEVA en particion " + e.Particion.ToString(), 2);
                HandlePartitionAlarm(((IntrusionPanel)sender).DireccionIP, e.Particion);
            }

            HandlePartitionStatusEvent((IntrusionPanel)sender, e);

            UpdatePartitionMapIconKey(((IntrusionPanel)sender).DireccionIP, e.Particion, e.Estado);

            // "IP|partition|state", e.g. "<ip>|2|P_ARMED".
            string mensaje = ((IntrusionPanel)sender).DireccionIP + "|" + e.Particion.ToString() + "|" + e.Estado;

            try
            {
                TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_EstadosParticionesPanel) { Data = mensaje });
            }
            catch (MIPException ex)
            {
                Globals.LogIt(true, "Estado particiones", "No se pudo enviar el mensaje de actualización: " + Environment.NewLine + string.Format("{0} - {1}", ex.GetType(), ex.Message), 2);
            }
        }

        // Control of PARTICION_ARMADA and PARTICION_DESARMADA events:
        private void HandlePartitionStatusEvent(IntrusionPanel sender, EstadoParticionesEventArgs e)
        {
            try
            {
                // ARMADA is raised only when the previous state is none of ARMED, ARMED_PARTIALLY
                // or ALARM. Example: READY to "P_ARMED" raises it, ALARM back to "P_ARMED" does
                // not, and ARMED to "P_ARMED_PARTIALLY" raises nothing in either branch.
                if ((e.Estado == "P_ARMED" || e.Estado == "P_ARMED_PARTIALLY") )
                {
                    if (e.EstadoAnterior != Partition.STATUS.ARMED &&
                        e.EstadoAnterior != Partition.STATUS.ARMED_PARTIALLY &&
                        e.EstadoAnterior != Partition.STATUS.ALARM)
                    {
                        HandlePartitionEvent(sender.DireccionIP, e.Particion, Events.PARTICION_ARMADA, "Armed ");
                    }
                }

                // Aquí hay que mirar que si no hay nada ni en arm, ni en armed_partial, ni en alarm, es que está desarmado
                if ((e.EstadoAnterior == Partition.STATUS.ARMED || e.EstadoAnterior == Partition.STATUS.ARMED_PARTIALLY) && (e.Estado != "P_ARMED" && e.Estado != "P_ARMED_PARTIALLY" && e.Estado != "P_IN_ALARM"))
                {
                    // Reached when the previous state was ARMED or ARMED_PARTIALLY and the new one
                    // is not armed, partially armed or in alarm. Example: ARMED to
                    // "P_READY_TO_ARM" raises DESARMADA; ARMED to "P_IN_ALARM" raises nothing, and
                    // ALARM to "P_READY_TO_ARM" also raises nothing because ALARM is not in the
                    // previous-state test.
                    HandlePartitionEvent(sender.DireccionIP, e.Particion, Events.PARTICION_DESARMADA, "Disarmed ");
                }
            }
            catch (Exception ex)
            {
                Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", "Excepción gestionando estado de partición: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
            }
        }

        private void Panel_EstadoPanel(object sender, EstadoPanelEventArgs e)
        {
            // "IP|state|name|type", with the name trimmed and the panel type sent as its integer
            // value.
            string mensaje = ((IntrusionPanel)sender).DireccionIP + "|" + e.Estado + "|" + ((IntrusionPanel)sender).Nombre.Trim() + "|" + ((int)((IntrusionPanel)sender).TipoPanel).ToString();
            try
            {
                TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_EstadoPanel) { Data = mensaje });
            }
            catch (MIPException ex)
            {
                Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", " No se pudo enviar el estado del panel: '" + mensaje + "'" + Environment.NewLine + "EXCEPCION: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
            }
        }

        private void Panel_EstadoSalidas(object sender, EstadoSalidaEventArgs e)
        {
            // Events are raised only for statuses flagged Nueva. "O_OFF" raises SALIDA_DESACTIVADA
            // and any other state, "O_UNKNOWN" included, raises SALIDA_ACTIVADA.
            if (e.Nueva)
            {
                if (e.Estado == "O_OFF")
                    HandleOutputEvent(((IntrusionPanel)sender).DireccionIP, e.Salida, Events.SALIDA_DESACTIVADA);
                else
                    HandleOutputEvent(((IntrusionPanel)sender).DireccionIP, e.Salida, Events.SALIDA_ACTIVADA);
            }

            // The icon is updated for every status report, new or not.
            UpdateOutputMapIconKey(((IntrusionPanel)sender).DireccionIP, e.Salida, e.Estado);
        }

        private void Panel_ConfiguracionZonas(object sender, ConfiguracionZonasEventArgs e)
        {
            // Unlike the state replies, this goes through EnvironmentManager.SendMessage rather
            // than the MessageCommunication broadcast, and it identifies the panel by name, not
            // IP: "name|zone count".
            EnvironmentManager.Instance.SendMessage(new Message(ZalraLiaDefinition.BG_ZonasPanel) { Data = ((IntrusionPanel)sender).Nombre + "|" + e.NumZonas.ToString() });
        }

        private void Panel_ConfiguracionParticiones(object sender, ConfiguracionParticionesEventArgs e)
        {
            // Same form for partitions: "name|partition count", sent through
            // EnvironmentManager.SendMessage.
            EnvironmentManager.Instance.SendMessage(new Message(ZalraLiaDefinition.BG_ParticionesPanel) { Data = ((IntrusionPanel)sender).Nombre + "|" + e.NumParticiones.ToString() });
        }

        private void Panel_ConfiguracionSalidas(object sender, ConfiguracionSalidasEventArgs e)
        {
        }

        private void Panel_LogMessage(object sender, LogMessageEventArgs e)
        {
            // ERRORES and FATAL are written with the error flag set; every other level goes to the
            // normal log.
            if (e.Nivel == LogMessageEventArgs.NIVELES.ERRORES || e.Nivel == LogMessageEventArgs.NIVELES.FATAL)
                Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", "[" + e.Nivel.ToString() + "] " + e.NombreEquipo + " - " + e.Mensaje, 2);
            else
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "[" + e.Nivel.ToString() + "] " + e.NombreEquipo + " - " + e.Mensaje, 2);
        }

        private void Panel_ErrorOcurrido(object sender, ErrorEventArgs e)
        {
            // Only a lost connection becomes a platform event (PANEL_ALARMA_DESCONEXION on the
            // panel item, matched by IP); every error, that one included, is also logged.
            if (e.Error == strings.ERR_CONNECTION_LOST)
            {
                HandleEvent(Events.PANEL_ALARMA_DESCONEXION, e.DireccionIP, "Panel " + e.NombreEquipo + " (" + e.DireccionIP + ")");
            }

            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "ERROR | (" + e.NombreEquipo + ") " + e.Error + " - " + e.Descripcion, 2);
        }
        private void Panel_NombreZonaRecibido(object sender, NuevaZonaEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NombreZonaRecibido recibido", 2);
            // A null or empty description leaves the item as it is.
            if (e.Descripcion != null && e.Descripcion != "")
            {
                try
                {
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - Entramos en el try", 2);
                    List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

                    Item parentItem = null;
                    foreach (Item item in configItems)
                    {
                        if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                            parentItem = item;
                    }
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - Hemos pasado el foreach de los paneles", 2);
                    if (parentItem != null)
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - parentItem != null", 2);

                        List<Item> hijos = parentItem.GetChildren();
                        Item zoneItem = null;
                        foreach (Item item in hijos)
                        {
                            // Matching by prefix finds the zone whether or not it was renamed
                            // before; if several children match, the last one wins.
                            if (item.Name.StartsWith("Z" + e.NumeroZona.ToString("D3")))
                            {
                                zoneItem = item;
                            }
                        }
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - Hemos pasado el foreach de las zonas", 2);
                        if (zoneItem != null)
                        {
                            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - zoneItem != null", 2);
                            // Compares against the full target name, e.g. "Z007 (Door)", so a
                            // description that has not changed costs no delete and save.
                            if (zoneItem.Name != "Z" + e.NumeroZona.ToString("D3") + " (" + e.Descripcion + ")")
                            {
                                // The replacement reuses the old item's ObjectId and parent, so
                                // the zone keeps its identity under a new name.
                                Item newZoneItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                                 parentItem.FQID.ObjectId,
                                 zoneItem.FQID.ObjectId,
                                 "Z" + e.NumeroZona.ToString("D3") + " (" + e.Descripcion + ")",
                                FolderType.No,
                                ZalraLiaDefinition.ZalraLiaZoneKind);
                                // Icon, enabled flag and every property are copied over before the
                                // old item is deleted, so the renamed zone keeps its map state and
                                // settings such as detector type or alarm options.
                                newZoneItem.MapIconKey = zoneItem.MapIconKey;
                                newZoneItem.Enabled = zoneItem.Enabled;
                                foreach (KeyValuePair<string, string> propiedad in zoneItem.Properties) newZoneItem.Properties[propiedad.Key] = propiedad.Value;
                                // Delete first, then save; the replacement carries the same
                                // ObjectId as the item it replaces.
                                Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, zoneItem);
                                Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newZoneItem);
                                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreZonaRecibido - Hemos guardado la configuracion SaveItem()", 2);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure at any step, the lookup included, is logged and the rename is
                    // dropped.
                    Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", "EXCEPCION: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                }
            }
        }

        /// <summary>
        /// Same rename flow as zones, with the "P" plus two-digit prefix, giving names such as "P03
        /// (Office)".
        /// </summary>
        private void Panel_NombreParticionRecibido(object sender, NuevaParticionEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NombreParticionRecibido recibido", 2);
            if (e.Description != null && e.Description != "")
            {
                try
                {
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - Entramos en el try", 2);
                    List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

                    Item parentItem = null;
                    foreach (Item item in configItems)
                    {
                        if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                            parentItem = item;
                    }
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - Hemos pasado el foreach de los paneles", 2);
                    if (parentItem != null)
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - parentItem != null", 2);

                        List<Item> hijos = parentItem.GetChildren();
                        Item partitionItem = null;
                        foreach (Item item in hijos)
                        {
                            if (item.Name.StartsWith("P" + e.NumeroParticion.ToString("D2")))
                            {
                                partitionItem = item;
                            }
                        }
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - Hemos pasado el foreach de las particiones", 2);
                        if (partitionItem != null)
                        {
                            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - partitionItem != null", 2);
                            // The item is rebuilt only when the name would actually change.
                            if (partitionItem.Name != "P" + e.NumeroParticion.ToString("D2") + " (" + e.Description + ")")
                            {
                                Item newPartitionItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                                 parentItem.FQID.ObjectId,
                                 partitionItem.FQID.ObjectId,
                                 "P" + e.NumeroParticion.ToString("D2") + " (" + e.Description + ")",
                                FolderType.No,
                                ZalraLiaDefinition.ZalraLiaPartitionKind);
                                // Unlike the zone rename, the icon is reset to the plain partition
                                // kind instead of copied; the next partition status sets the state
                                // icon again.
                                newPartitionItem.MapIconKey = ZalraLiaDefinition.ZalraLiaPartitionKind;
                                newPartitionItem.Enabled = partitionItem.Enabled;
                                foreach (KeyValuePair<string, string> propiedad in partitionItem.Properties) newPartitionItem.Properties[propiedad.Key] = propiedad.Value;
                                Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, partitionItem);
                                Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newPartitionItem);
                                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreParticionRecibido - Hemos guardado la configuracion SaveItem()", 2);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", "EXCEPCION: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                }
            }
        }

        /// <summary>
        /// Same rename flow for outputs; the prefix is the panel's own NombreSalida, and the new
        /// name appends the description in parentheses.
        /// </summary>
        private void Panel_NombreSalidaRecibido(object sender, NuevaSalidaEventArgs e)
        {
            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "Panel_NombreSalida recibido", 2);
            if (e.Description != null && e.Description != "")
            {
                try
                {
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - Entramos en el try", 2);
                    List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);

                    Item parentItem = null;
                    foreach (Item item in configItems)
                    {
                        if (item.Properties[PROPERTY_NAMES.IP_ADDRESS] == ((IntrusionPanel)sender).DireccionIP)
                            parentItem = item;
                    }
                    Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - Hemos pasado el foreach de los paneles", 2);
                    if (parentItem != null)
                    {
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - parentItem != null", 2);

                        List<Item> hijos = parentItem.GetChildren();
                        Item outputItem = null;
                        foreach (Item item in hijos)
                        {
                            // Matches any child whose name begins with NombreSalida; the last
                            // match wins.
                            if (item.Name.StartsWith(e.NombreSalida))
                            {
                                outputItem = item;
                            }
                        }
                        Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - Hemos pasado el foreach de las salidas", 2);
                        if (outputItem != null)
                        {
                            Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - outputItem != null", 2);
                            if (outputItem.Name != e.NombreSalida + " (" + e.Description + ")")
                            {
                                Item newOutputItem = new Item(EnvironmentManager.Instance.MasterSite.ServerId,
                                 parentItem.FQID.ObjectId,
                                 outputItem.FQID.ObjectId,
                                 e.NombreSalida + " (" + e.Description + ")",
                                FolderType.No,
                                ZalraLiaDefinition.ZalraLiaOutputKind);
                                // The icon is reset to the unknown-output kind, as for a newly
                                // created output, until the next output status sets it.
                                newOutputItem.MapIconKey = Identifiers.RalnotixOutputUnknownKind;
                                newOutputItem.Enabled = outputItem.Enabled;
                                foreach (KeyValuePair<string, string> propiedad in outputItem.Properties) newOutputItem.Properties[propiedad.Key] = propiedad.Value;
                                Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, outputItem);
                                Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, newOutputItem);
                                Globals.LogIt(false, " > > ZalraLiaBackgroundPlugin", "NombreSalidaRecibido - Hemos guardado la configuracion SaveItem()", 2);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Globals.LogIt(true, " > > ZalraLiaBackgroundPlugin", "EXCEPCION: " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                }
            }
        }
        #endregion

        /// <summary>
        /// Función probablemente no utilizada
        /// </summary>
        private int ProcesarCodigoError(string v)
        {
            int sErrorCode = -1;
            int.TryParse(v.Substring(1, 2), out sErrorCode);
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", " Mensaje de error: " + v + "(" + sErrorCode.ToString() + ")", 2);
            TransmitMessageBroadcast(new Message(ZalraLiaDefinition.BG_ErrorCode) { Data = v });
            return sErrorCode;
        }

        /// <summary>
        /// Looks up the panel item by IP and its zone child by the "Z" plus three-digit prefix,
        /// then maps the state string to an icon for that zone's detector type and notifies the
        /// event server.
        /// </summary>
        private void UpdateZoneMapIconKey(string direccionIP, int zona, string estado)
        {
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item panelItem = null;
            bool encontrado = false;
            // Stops at the first item with this IP; the alarm and event methods instead keep the
            // last match.
            for (int i = 0; i < items.Length && !encontrado; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    panelItem = items[i];
                    encontrado = true;
                }
            }

            if (panelItem != null)
            {
                List<Item> hijos = panelItem.GetChildren();
                Item[] children = hijos.ToArray();
                Item zoneItem = null;
                bool existe = false;
                string itemKey = "Z" + zona.ToString("D3");
                // Stops at the first child whose name starts with the key, e.g. "Z007" matches
                // "Z007 (Door)". When the panel or zone is missing, nothing happens and nothing is
                // logged.
                for (int i = 0; i < children.Length && !existe; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        zoneItem = children[i];
                        existe = true;
                    }
                }

                if (zoneItem != null)
                {
                    Guid mapIconKey = ZalraLiaDefinition.ZalraLiaZoneKind;

                    // Every recognised state string picks its ZoneStatus; anything else falls to
                    // UNKNOWN. The detector type is read from the zone item's own properties, so
                    // zones of the same state can have different icons.
                    switch (estado)
                    {
                        case "Z_ARMED":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.ARMED, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_BYPASSED":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.BYPASSED, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_IN_ALARM":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.INALARM, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_OPEN":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.OPEN, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_READY":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.READY, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_TAMPER":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.TAMPER, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        case "Z_TROUBLE":
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.TROUBLE, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                        default:
                            mapIconKey = RalnotixIconManager.GetZoneIconGuid(ZoneStatus.UNKNOWN, RalnotixExtensions.GetProperty(zoneItem, PROPERTY_NAMES.DETECTOR_TYPE));
                            break;
                    }
                    // The icon is applied through RalnotixIconManager together with the raw state
                    // string, then ItemStatusChanged tells the event server the item changed so
                    // clients can refresh it.
                    RalnotixIconManager.SetIconByItemStatus(zoneItem, estado, mapIconKey, "Zone");
                    EventServerControl.Instance.ItemStatusChanged(zoneItem);
                }
            }
        }

        /// <summary>
        /// Same lookup as the zone version with the "P" plus two-digit key. Partition icons come
        /// straight from ZalraLiaDefinition kinds, and a missing panel or partition is logged.
        /// </summary>
        private void UpdatePartitionMapIconKey(string direccionIP, int particion, string estado)
        {
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item panelItem = null;
            bool encontrado = false;
            for (int i = 0; i < items.Length && !encontrado; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    panelItem = items[i];
                    encontrado = true;
                }
            }

            if (panelItem != null)
            {
                List<Item> hijos = panelItem.GetChildren();
                Item[] children = hijos.ToArray();
                Item partitionItem = null;
                bool existe = false;
                string itemKey = "P" + particion.ToString("D2");
                for (int i = 0; i < children.Length && !existe; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        partitionItem = children[i];
                        existe = true;
                    }
                }

                if (partitionItem != null)
                {
                    Guid mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionKind;

                    switch (estado)
                    {
                        case "P_ARMED":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionArmedKind;
                            break;
                        case "P_ARMED_PARTIALLY":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionArmedPartiallyKind;
                            break;
                        case "P_IN_ALARM":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionInAlarmKind;
                            break;
                        case "P_NOT_READY":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionNotReadyKind;
                            break;
                        case "P_READY_TO_ARM":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionReadyKind;
                            break;
                        case "P_TROUBLE":
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionTroubleKind;
                            break;
                        default:
                            mapIconKey = ZalraLiaDefinition.ZalraLiaPartitionKind;
                            break;
                    }
                    // Unlike zones and outputs, the icon is set directly on the item instead of
                    // through RalnotixIconManager; an unrecognised state resets it to the plain
                    // partition kind.
                    partitionItem.MapIconKey = mapIconKey;
                    EventServerControl.Instance.ItemStatusChanged(partitionItem);
                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt(" + direccionIP + " - " + particion.ToString() + ")  == null", 2);
                }
            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it(" + direccionIP + ") == null", 2);
            }
        }

        /// <summary>
        /// Same lookup with the "O" plus three-digit key, e.g. output 12 gives "O012".
        /// </summary>
        private void UpdateOutputMapIconKey(string direccionIP, int salida, string estado)
        {
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item panelItem = null;
            bool encontrado = false;
            for (int i = 0; i < items.Length && !encontrado; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    panelItem = items[i];
                    encontrado = true;
                }
            }

            if (panelItem != null)
            {
                List<Item> hijos = panelItem.GetChildren();
                Item[] children = hijos.ToArray();
                Item outputItem = null;
                bool existe = false;
                string itemKey = "O" + salida.ToString("D3");
                for (int i = 0; i < children.Length && !existe; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        outputItem = children[i];
                        existe = true;
                    }
                }

                if (outputItem != null)
                {
                    Guid mapIconKey = Identifiers.RalnotixOutputUnknownKind;

                    // Only "O_OFF" and "O_ON" change the icon; any other state keeps the
                    // unknown-output icon.
                    switch (estado)
                    {
                        case "O_OFF":
                            mapIconKey = Identifiers.RalnotixOutputOffKind;
                            break;
                        case "O_ON":
                            mapIconKey = Identifiers.RalnotixOutputOnKind;
                            break;
                        case "O_UNKNOWN":
                            mapIconKey = Identifiers.RalnotixOutputUnknownKind;
                            break;
                    }
                    RalnotixIconManager.SetIconByItemStatus(outputItem, estado, mapIconKey, "Output");
                    EventServerControl.Instance.ItemStatusChanged(outputItem);
                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "outIt(" + direccionIP + " - " + salida.ToString() + ")  == null", 2);
                }
            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it(" + direccionIP + ") == null", 2);
            }
        }

        /// <summary>
        /// Se ha recibido una nueva alarma del panel y hay que alertar a Milestone. Esta función 
        /// envía información al EventServer para que lo muestre en el cliente.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="zona"></param>
        private void HandleZoneAlarm(string ip, int zona)
        {
            Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "Entramos en HandleZoneAlarm (" + ip + ") Zona " + zona.ToString(), 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            // No break: with several items for one IP, the last one wins. The same holds for the
            // child scan below.
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == ip)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "it != null. Hay un nodo panel con esa IP", 2);
                List<Item> hijos = it.GetChildren();
                Item[] children = hijos.ToArray();
                Item zoneIt = null;
                string itemKey = "Z" + zona.ToString("D3");
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        zoneIt = children[i];
                    }
                }

                if (zoneIt != null)
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "zoneIt != null. Hay una zona hija de ese panel con este numero", 2);

                    // The panel item's name goes into CustomTag, so the event names the zone while
                    // still showing which panel it came from.
                    EventHeader newEvent = new EventHeader()
                    {
                        ID = Guid.NewGuid(),
                        Class = "Operational",
                        Type = "Power",
                        Timestamp = System.DateTime.Now,
                        Message = Events.ZONA_ALARMA,
                        Name = zoneIt.Name,
                        Source = new EventSource()
                        {
                            FQID = zoneIt.FQID,
                            Name = zoneIt.Name
                        },
                        CustomTag = it.Name
                    };

                    // The description is built from the zone key, e.g. "Alarm " + zone label + "
                    // Z007".
                    AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                    {
                        EventHeader = newEvent,
                        Description = "Alarm " + strings.DIC_ZONE + " " + itemKey
                    };

                    // NewEventCommand records the event; the zone alarm is raised separately
                    // below.
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                    {
                        Data = newAnalyticsEvent
                    });

                    // The alarm reuses the same EventHeader, so event and alarm share ID, message
                    // and source. Whether an alarm is actually sent depends on the zone item's
                    // RaiseAlarms property.
                    SendAlarmToMilestone(zoneIt, newEvent);

                    EventServerControl.Instance.ItemStatusChanged(zoneIt);
                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "zoneIt == null", 2);
                }
            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it == null", 2);
            }
        }

        /// <summary>
        /// Se ha producido un suceso en alguna de las zonas... Le decimos a Milestone el tema de los eventos de zonas.
        /// </summary>
        /// <param name="direccionIP"></param>
        /// <param name="zona"></param>
        private void HandleZoneEvent(string direccionIP, int zona, string message, string descriptionPrefix)
        {
            Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "Entramos en HandleZoneAlarm (" + direccionIP + ") Zona " + zona.ToString(), 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "it != null. Hay un nodo panel con esa IP", 2);
                List<Item> hijos = it.GetChildren();
                Item[] children = hijos.ToArray();
                Item zoneIt = null;
                // Same zone lookup as HandleZoneAlarm; callers pass the event message and a
                // description prefix such as "Bypassed ".
                string itemKey = "Z" + zona.ToString("D3");
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        zoneIt = children[i];
                    }
                }

                if (zoneIt != null)
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "zoneIt != null. Hay una zona hija de ese panel con este numero", 2);

                    // Same header as the zone alarm but with the caller's message; only an event
                    // is sent, never an alarm.
                    EventHeader newEvent = new EventHeader()
                    {
                        ID = Guid.NewGuid(),
                        Class = "Operational",
                        Type = "Power",
                        Timestamp = System.DateTime.Now,
                        Message = message,
                        Name = zoneIt.Name,
                        Source = new EventSource()
                        {
                            FQID = zoneIt.FQID,
                            Name = zoneIt.Name
                        },
                        CustomTag = it.Name
                    };

                    AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                    {
                        EventHeader = newEvent,
                        Description = descriptionPrefix + strings.DIC_ZONE + " " + itemKey
                    };

                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                    {
                        Data = newAnalyticsEvent
                    });

                    EventServerControl.Instance.ItemStatusChanged(zoneIt);
                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "zoneIt == null", 2);
                }
            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it == null", 2);
            }
        }

        /// <summary>
        /// Partition alarm: the same lookup with the "P" plus two-digit key, raising a
        /// PARTICION_ALARMA event. No alarm is sent for partitions.
        /// </summary>
        private void HandlePartitionAlarm(string direccionIP, int particion)
        {
            Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "Entramos en HandlePartitionAlarm (" + direccionIP + ") Particion " + particion.ToString(), 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "it != null. Hay un nodo panel con esa IP", 2);
                List<Item> hijos = it.GetChildren();
                Item[] children = hijos.ToArray();
                Item partIt = null;
                string itemKey = "P" + particion.ToString("D2");
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        partIt = children[i];
                    }
                }

                if (partIt != null)
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt != null. Hay una particion hija de ese panel con este numero", 2);

                    EventHeader newEvent = new EventHeader()
                    {
                        ID = Guid.NewGuid(),
                        Class = "Operational",
                        Type = "Power",
                        Timestamp = System.DateTime.Now,
                        Message = Events.PARTICION_ALARMA,
                        Name = partIt.Name,
                        Source = new EventSource()
                        {
                            FQID = partIt.FQID,
                            Name = partIt.Name
                        },
                        CustomTag = it.Name
                    };

                    AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                    {
                        EventHeader = newEvent,
                        Description = "Alarm " + strings.DIC_PARTITION + " " + itemKey
                    };

                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                    {
                        Data = newAnalyticsEvent
                    });

                    // The event server is notified so the partition item's state is refreshed even
                    // though no alarm was raised.
                    EventServerControl.Instance.ItemStatusChanged(partIt);

                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt == null", 2);
                }

            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it == null", 2);
            }
        }

        /// <summary>
        /// Se ha producido un suceso en alguna de las particiones... Le decimos a Milestone el tema de los eventos de particiones.
        /// </summary>
        /// <param name="direccionIP"></param>
        /// <param name="particion"></param>
        /// <param name="message"></param>
        private void HandlePartitionEvent(string direccionIP, int particion, string message, string descriptionPrefix)
        {
            Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "Entramos en HandlePartitionAlarm (" + direccionIP + ") Particion " + particion.ToString(), 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "it != null. Hay un nodo panel con esa IP", 2);
                List<Item> hijos = it.GetChildren();
                Item[] children = hijos.ToArray();
                Item partIt = null;
                // Same lookup and event as HandlePartitionAlarm; the message and the description
                // prefix ("Armed ", "Disarmed ") come from HandlePartitionStatusEvent.
                string itemKey = "P" + particion.ToString("D2");
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        partIt = children[i];
                    }
                }

                if (partIt != null)
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt != null. Hay una particion hija de ese panel con este numero", 2);

                    EventHeader newEvent = new EventHeader()
                    {
                        ID = Guid.NewGuid(),
                        Class = "Operational",
                        Type = "Power",
                        Timestamp = DateTime.Now,
                        Message = message,
                        Name = partIt.Name,
                        Source = new EventSource()
                        {
                            FQID = partIt.FQID,
                            Name = partIt.Name
                        },
                        CustomTag = it.Name
                    };

                    AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                    {
                        EventHeader = newEvent,
                        Description = descriptionPrefix + strings.DIC_PARTITION + " " + itemKey
                    };

                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                    {
                        Data = newAnalyticsEvent
                    });

                    EventServerControl.Instance.ItemStatusChanged(partIt);

                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt == null", 2);
                }

            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it == null", 2);
            }
        }

        /// <summary>
        /// Raises an output on or off event on the output item found by the "O" plus three-digit
        /// key; nothing is sent when the panel or output item is missing.
        /// </summary>
        private void HandleOutputEvent(string direccionIP, int salida, string message)
        {
            Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "Entramos en HandleOutputEvent (" + direccionIP + ") Salida " + salida.ToString(), 2);
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == direccionIP)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "it != null. Hay un nodo panel con esa IP", 2);
                List<Item> hijos = it.GetChildren();
                Item[] children = hijos.ToArray();
                Item outIt = null;
                string itemKey = "O" + salida.ToString("D3");
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].Name.StartsWith(itemKey))
                    {
                        outIt = children[i];
                    }
                }

                if (outIt != null)
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt != null. Hay una salida hija de ese panel con este numero", 2);

                    // The event Type here is "ZalraLia", where the zone and partition events use
                    // "Power".
                    EventHeader newEvent = new EventHeader()
                    {
                        ID = Guid.NewGuid(),
                        Class = "Operational",
                        Type = "ZalraLia",
                        Timestamp = System.DateTime.Now,
                        Message = message,
                        Name = outIt.Name,
                        Source = new EventSource()
                        {
                            FQID = outIt.FQID,
                            Name = outIt.Name
                        },
                        CustomTag = it.Name
                    };

                    AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                    {
                        EventHeader = newEvent,
                        Description = "Status changed " + strings.DIC_OUTPUT + " " + itemKey
                    };

                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                    {
                        Data = newAnalyticsEvent
                    });

                    EventServerControl.Instance.ItemStatusChanged(outIt);
                }
                else
                {
                    Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", "partIt == null", 2);
                }
            }
            else
            {
                Globals.LogIt(false, " > > > ZalraLiaBackgroundPlugin", " it == null", 2);
            }
        }

        /// <summary>
        /// Panel-level event: itemKey is matched against the panel items' IP property, and the
        /// panel item itself becomes the source. With no matching item, nothing is sent.
        /// </summary>
        private void HandleEvent(string eventText, string itemKey, string mensaje)
        {
            List<Item> configItems = Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            Item[] items = configItems.ToArray();
            Item it = null;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Properties[PROPERTY_NAMES.IP_ADDRESS] == itemKey)
                {
                    it = items[i];
                }
            }

            if (it != null)
            {
                // CustomTag carries the caller's text, e.g. "Panel name(IP)", instead of a panel
                // name as in the child-item events.
                EventHeader newEvent = new EventHeader()
                {
                    ID = Guid.NewGuid(),
                    Class = "Operational",
                    Type = "Power",
                    Timestamp = System.DateTime.Now,
                    Message = eventText,
                    Name = it.Name,
                    Source = new EventSource()
                    {
                        FQID = it.FQID,
                        Name = it.Name
                    },
                    CustomTag = mensaje
                };

                // The description prefixes that same text with "Alarma en ".
                AnalyticsEvent newAnalyticsEvent = new AnalyticsEvent
                {
                    EventHeader = newEvent,
                    Description = "Alarma en " + mensaje
                };

                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewEventCommand)
                {
                    Data = newAnalyticsEvent
                });

                EventServerControl.Instance.ItemStatusChanged(it);
            }
        }

        #region "Alarmes"
        /// <summary>
        /// Sends an alarm for an event only when the item's RaiseAlarms property says so; the
        /// camera references attached depend on the ShowCameras and AssociatedCameras properties of
        /// the same item.
        /// </summary>
        public static void SendAlarmToMilestone(Item it, EventHeader eh)
        {
            // A missing property counts as "false". bool.Parse accepts only true or false in any
            // letter case, so any other stored text throws here.
            bool raiseAlarms = bool.Parse(RalnotixExtensions.GetProperty(it, "RaiseAlarms") ?? "false");

            Globals.LogIt(false, nameof(SendAlarmToMilestone), $"RaiseAlamrs?{raiseAlarms}", 2);

            if (raiseAlarms == false) return;

            // create source
            Globals.LogIt(false, nameof(SendAlarmToMilestone), "Alarm from event " + eh.Message + " will be fired ! ", 2);

            // ShowCameras is read the same way and only decides whether the cameras are attached;
            // without it the alarm carries an empty reference list.
            bool showCameras = bool.Parse(RalnotixExtensions.GetProperty(it, "ShowCameras") ?? "false");

            string zoneAssociatedCamerasGuids = RalnotixExtensions.GetProperty(it, "AssociatedCameras") ?? "";
            List<Item> configCameras = GetAssociatedCameras(zoneAssociatedCamerasGuids);
            ReferenceList rl = new ReferenceList();

            // Each resolved camera becomes a Reference holding its FQID.
            if (showCameras) rl.AddRange(configCameras.Select(e => new Reference { FQID = e?.FQID }));

            Alarm alarm = new Alarm { EventHeader = eh, ReferenceList = rl };

            // The alarm carries the original EventHeader, so it points to the same source and
            // message as the event sent just before it.
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.NewAlarmCommand) { Data = alarm });

            Globals.LogIt(false, nameof(SendAlarmToMilestone), "Alarm sent to Eevent Server: " + eh.Name, 2);
        }

        /// <summary>
        /// Turns a comma-separated list of camera GUIDs into camera items. Entries that fail to
        /// parse or that no camera matches are skipped; e.g. "g1,bad,g2" yields at most two
        /// cameras. Null or blank input returns an empty list.
        /// </summary>
        public static List<Item> GetAssociatedCameras(string zoneAssociatedCamerasGuids)
        {
            List<Item> associatedCameras = new List<Item>();
            try
            {
                if (string.IsNullOrWhiteSpace(zoneAssociatedCamerasGuids)) return associatedCameras;
                string[] associatedCamerasGuids = zoneAssociatedCamerasGuids.Split(',');
                if (associatedCamerasGuids.Length == 0) return associatedCameras;

                for (int i = 0; i < associatedCamerasGuids.Length; i++)
                {
                    // Bad entries are skipped with continue, so one malformed GUID does not
                    // discard the rest of the list.
                    if (!Guid.TryParse(associatedCamerasGuids[i], out Guid cameraGuid)) continue;
                    Item cameraItem = Configuration.Instance.GetItem(cameraGuid, Kind.Camera);
                    if (cameraItem == null) continue;
                    associatedCameras.Add(cameraItem);
                }
            }
            catch (Exception ex)
            {
                // On an exception the cameras found so far are still returned; the error goes to
                // the normal log, not the error log.
                Globals.LogIt(false, nameof(GetAssociatedCameras), ex.ToString(), 2);
            }
            return associatedCameras;
        }
        #endregion

        /// <summary>
        /// Sends a raw command string to the live panel whose IP is in the item's IP property; an
        /// item with an IP that is not live is ignored.
        /// </summary>
        internal void SendCommand(Item itemDestino, string comando)
        {
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Llamada a SendCommand", 2);
            string IP = itemDestino.Properties[PROPERTY_NAMES.IP_ADDRESS];
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "IP del Item destino: " + IP, 2);
            if (_paneles.ContainsKey(IP))
            {
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "    El item existe. Se envía [" + comando + "] al panel con IP " + IP, 2);
                IntrusionPanel panel = _paneles[IP];
                panel.EnviarMensaje(comando, true, -1);
            }
        }

        /// <summary>
        /// Resolves the target panel from the item, or from the item's parent for partitions, zones
        /// and outputs, then turns the command into a panel call. Any other kind leaves IP empty,
        /// no panel is found, and nothing runs.
        /// </summary>
        internal void EnviarComandoPanel(Item item, string comando, bool valor = false)
        {
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "Llamada a EnviarComandoPanel", 2);
            string IP = "";
            if (item.FQID.Kind == Identifiers.RalnotixPanelIntrusionKind)
            {
                IP = item.Properties[PROPERTY_NAMES.IP_ADDRESS];
            }
            else if (item.FQID.Kind == ZalraLiaDefinition.ZalraLiaPartitionKind || item.FQID.Kind == ZalraLiaDefinition.ZalraLiaZoneKind || item.FQID.Kind == ZalraLiaDefinition.ZalraLiaOutputKind)
            {
                IP = item.GetParent().Properties[PROPERTY_NAMES.IP_ADDRESS];
            }
            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "IP del Item destino: " + IP, 2);
            // A known IP is required; for an unknown one the method ends silently after logging
            // the IP it looked for.
            if (_paneles.ContainsKey(IP))
            {
                Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", "    El item existe. Se envía [" + comando + "] a las particiones del panel con IP " + IP, 2);
                IntrusionPanel panel = _paneles[IP];
                if (item.FQID.Kind == Identifiers.RalnotixPanelIntrusionKind)
                {
                    switch (comando)
                    {
                        // Whole-panel commands: arm, disarm and arm-stay act on all partitions;
                        // any other command does nothing.
                        case Control.CMD_ARMAR:
                            panel.ArmarTodo();
                            break;
                        case Control.CMD_DESARMAR:
                            panel.DesarmarTodo();
                            break;
                        case Control.CMD_ARMAR_STAY:
                            panel.ArmarTodoStay();
                            break;
                    }
                }
                else if (item.FQID.Kind == ZalraLiaDefinition.ZalraLiaPartitionKind)
                {
                    // The partition number is read from characters 1 and 2 of the item name, e.g.
                    // "P03 (Office)" gives 3, so partition names must keep that "P" plus two-digit
                    // form.
                    int particion = int.Parse(item.Name.Substring(1, 2));
                    switch (comando)
                    {
                        case Control.CMD_ARMAR:
                            panel.ArmarParticion(particion);
                            break;
                        case Control.CMD_DESARMAR:
                            panel.DesarmarParticion(particion);
                            break;
                        case Control.CMD_ARMAR_STAY:
                            panel.ArmarParticionStay(particion);
                            break;
                    }
                }
                else if (item.FQID.Kind == ZalraLiaDefinition.ZalraLiaZoneKind)
                {
                    int numZona;
                    // Characters 1 to 3 of the name give the zone number, e.g. "Z007 (Door)" gives
                    // 7; a name that does not parse is logged as an error.
                    if (int.TryParse(item.Name.Substring(1, 3), out numZona))
                    {
                        if (panel.Zonas.ContainsKey(numZona))
                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", $"Command: {comando}. Anular={valor}. " + $"Zone={numZona}. Status={panel.Zonas[numZona].Status}", 2);
                        else
                            Globals.LogIt(false, " > ZalraLiaBackgroundPlugin", $"Command: {comando}. Anular={valor}. " + $"Zone={numZona}. No key found.", 2);
                        // Only the bypass command acts on zones; any other command ends here after
                        // the log line.
                        if (comando != Control.CMD_ANULAR)
                            return;

                        // valor true bypasses a zone that is not yet bypassed, valor false
                        // restores one that is; in the other cases, or for a zone unknown to the
                        // panel, nothing is sent, so repeating a command has no effect.
                        if (valor)
                        {
                            if (panel.Zonas.ContainsKey(numZona) && panel.Zonas[numZona].Status != Zone.STATUS.BYPASSED)
                            {
                                panel.AnularZona(numZona);
                            }
                        }else
                        {
                            if (panel.Zonas.ContainsKey(numZona) && panel.Zonas[numZona].Status == Zone.STATUS.BYPASSED)
                            { 
                                panel.RestablecerZona(numZona);
                            }
                        }
                    }
                    else
                    {
                        Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", "No se pudo ejecutar el comando " + comando + " en el item " + item.Name + ". No se pudo identificar el ID de la zona.", 2);
                    }
                }
                else if (item.FQID.Kind == ZalraLiaDefinition.ZalraLiaOutputKind)
                {
                    int numSalida;
                    // Output numbers come from the same name positions, e.g. "O012 (Siren)" gives
                    // 12.
                    if (int.TryParse(item.Name.Substring(1, 3), out numSalida))
                    {
                        // Only the activate command acts on outputs, and only on outputs the panel
                        // knows.
                        if (comando != Control.CMD_ACTIVAR)
                            return;
                        if (panel.Salidas.ContainsKey(numSalida))
                        {
                            if (valor)
                            {
                                // valor true turns on an output that is not ON, false turns off
                                // one that is not OFF. An output in an unknown state is therefore
                                // switched in either direction.
                                if (panel.Salidas[numSalida].Status != Output.STATUS.ON)
                                {
                                    panel.ActivarSalida(numSalida);
                                }
                            }
                            else
                            {
                                if (panel.Salidas[numSalida].Status != Output.STATUS.OFF)
                                {
                                    panel.DesactivarSalida(numSalida);
                                }
                            }
                        }
                    }
                    else
                    {
                        Globals.LogIt(true, " > ZalraLiaBackgroundPlugin", "No se pudo ejecutar el comando " + comando + " en el item " + item.Name + ". No se pudo identificar el ID de la salida.", 2);
                    }
                }
            }
        }

        /// <summary>
        /// Every broadcast in this class goes through here. With no message channel, as when Init
        /// ran without a licence, the message is dropped.
        /// </summary>
        internal void TransmitMessageBroadcast(Message msg)
        {
            // TransmitMessage runs on its own task, so callers such as panel event handlers do not
            // wait for delivery. The three nulls leave destination, sender and related id unset,
            // and separate calls have no guaranteed order.
            if (_messageCommunication != null) Task.Factory.StartNew( ()=> _messageCommunication.TransmitMessage(msg, null, null, null));
        }
    }
}
