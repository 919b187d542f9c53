using System;
using System.Collections.ObjectModel;
using System.Linq;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// Event Server work: ZalraLiaBackgroundPlugin and ZalraLiaRuleActionManager against the panel stand-in.
    /// </summary>
    public class EventServerTests : EventServer
    {
        /// <summary>
        /// Five devices cover the two partitions and three zones but leave the output over the
        /// limit.
        /// </summary>
        public EventServerTests() : base(5) { }

        [Fact]
        public void PanelsConnectAtStartAndOnConfigurationChangeAndDisconnectWhenDisabledRemovedOrClosed()
        {
            Arrancar();
            // Exactly one session after start shows the saved enabled panel was connected once.
            Assert.Equal(1, central.Sesiones);

            panel.Enabled = false;
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            Assert.True(Esperar.Hasta(() => central.Sesiones == 0));

            panel.Enabled = true;
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            Assert.True(Esperar.Hasta(() => central.Sesiones == 1));

            // Deleting the panel item from the configuration must end its session, as disabling it
            // does.
            Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            Assert.True(Esperar.Hasta(() => central.Sesiones == 0));

            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            Assert.True(Esperar.Hasta(() => central.Sesiones == 1));
            // Closing the background plug-in disconnects panels that are still enabled.
            fondo.Close();
            Assert.True(Esperar.Hasta(() => central.Sesiones == 0));
            fondo.Init(); // Dispose closes it again
        }

        [Fact]
        public void ReportedDevicesBecomeNamedItemsEnabledWithinTheLicence()
        {
            Arrancar();
            // Names are sorted ordinally, so the output comes first and zones last.
            Assert.Equal(new[] { "O001 (Siren)", "P01 (Ground floor)", "P02 (First floor)", "Z001 (Front door)", "Z002 (Hall)", "Z003 (Office)" },
                panel.GetChildren().Select(i => i.Name).OrderBy(n => n));
            // Licensed for 5 devices: the 2 partitions and 3 zones come first, the output finds the limit reached.
            Assert.Equal(new[] { true, true, true, true, true, false }, new[] { "P01", "P02", "Z001", "Z002", "Z003", "O001" }.Select(n => Hijo(n).Enabled));
            Assert.Equal(Identifiers.RalnotixZoneKind, Hijo("Z001").FQID.Kind);

            // The panel reports labels other than the stored names: the items keep their ids and settings.
            Item zona = Hijo("Z001"), particion = Hijo("P01");
            zona.Name = "Z001 (Back door)";
            zona.Properties["DetectorType"] = "MagneticContact";
            particion.Name = "P01 (Basement)";
            panel.Enabled = false;
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            Assert.True(Esperar.Hasta(() => central.Sesiones == 0));
            panel.Enabled = true;
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            // After reconnecting, the names come back from the panel's labels while the ObjectIds
            // and the DetectorType set on the item are kept.
            Assert.True(Esperar.Hasta(() => Hijo("Z001").Name == "Z001 (Front door)" && Hijo("P01").Name == "P01 (Ground floor)"));
            Assert.Equal(new[] { zona.FQID.ObjectId, particion.FQID.ObjectId }, new[] { Hijo("Z001").FQID.ObjectId, Hijo("P01").FQID.ObjectId });
            Assert.Equal("MagneticContact", Hijo("Z001").Properties["DetectorType"]);
        }

        [Fact]
        public void StateChangesSetIconsAndBecomeEventsAndAlarms()
        {
            // The camera is saved before start so its ObjectId can be listed in the zone's
            // AssociatedCameras.
            Item camara = NuevaCamara();
            Arrancar();
            Item zona = Hijo("Z001");
            zona.Properties["RaiseAlarms"] = "True";
            zona.Properties["ShowCameras"] = "True";
            zona.Properties["AssociatedCameras"] = camara.FQID.ObjectId.ToString();

            // Commands go over the bus as the command, the panel address and the device number,
            // separated by "|".
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "ARM|" + ip + "|1" }, null, null, null);
            Assert.True(Esperar.Hasta(() => Hijo("P01").MapIconKey == Identifiers.RalnotixPartitionArmedKind));
            central.Ejecutar("open 1");
            // Only zone 1 has RaiseAlarms set, and opening it while partition 1 is armed yields
            // exactly one alarm.
            Assert.True(Esperar.Hasta(() => Enviados(MessageId.Server.NewAlarmCommand).Length == 1));
            Alarm alarma = (Alarm)Enviados(MessageId.Server.NewAlarmCommand)[0].Data;
            Assert.Equal(Events.ZONA_ALARMA, alarma.EventHeader.Message);
            // The alarm's single reference is the camera associated with the zone.
            Assert.Equal(camara.FQID, alarma.ReferenceList.Single().FQID);
            // With no DetectorType set, the zone takes the volumetric alarm icon, and its
            // partition also shows the alarm icon.
            Assert.True(Esperar.Hasta(() => zona.MapIconKey == Identifiers.RalnotixZoneVolumetricInAlarmKind && Hijo("P01").MapIconKey == Identifiers.RalnotixPartitionInAlarmKind));

            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "DISARM|" + ip + "|1" }, null, null, null);
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "ARM|" + ip + "|2" }, null, null, null);
            Assert.True(Esperar.Hasta(() => Hijo("P02").MapIconKey == Identifiers.RalnotixPartitionArmedKind));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "DISARM|" + ip + "|2" }, null, null, null);
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "BYPASS|" + ip + "|3" }, null, null, null);
            Assert.True(Esperar.Hasta(() => Hijo("Z003").MapIconKey == Identifiers.RalnotixZoneVolumetricBypassedKind));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "BYPASS|" + ip + "|3" }, null, null, null);
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "ACTIVATE_OUTPUT|" + ip + "|1" }, null, null, null);
            Assert.True(Esperar.Hasta(() => Hijo("O001").MapIconKey == Identifiers.RalnotixOutputOnKind));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "DEACTIVATE_OUTPUT|" + ip + "|1" }, null, null, null);
            central.Ejecutar("fault Y");
            Assert.True(Esperar.Hasta(() => Eventos().Any(e => e.EventHeader.Message == Events.PANEL_ALARMA_TAMPER_CAMPANA)));
            central.Colgar();

            string[] esperados = { Events.PARTICION_ARMADA, Events.ZONA_ALARMA, Events.PARTICION_ALARMA, Events.PARTICION_DESARMADA, Events.ZONA_ANULADA,
                                   Events.ZONA_RESTABLECIDA, Events.SALIDA_ACTIVADA, Events.SALIDA_DESACTIVADA, Events.PANEL_ALARMA_TAMPER_CAMPANA, Events.PANEL_ALARMA_DESCONEXION };
            // On failure, the message lists the event texts received so far.
            Assert.True(Esperar.Hasta(() => esperados.All(t => Eventos().Any(e => e.EventHeader.Message == t))), string.Join(", ", Eventos().Select(e => e.EventHeader.Message)));
            // The event's source is the item, named with its panel label.
            Assert.Equal("Z001 (Front door)", Eventos().First(e => e.EventHeader.Message == Events.ZONA_ALARMA).EventHeader.Source.Name);
            lock (estados) Assert.Contains(estados, i => i.Name == "Z001 (Front door)");
        }

        /// <summary>
        /// Each Smart Client request must be answered with its matching broadcast, and answers are
        /// matched by exact data.
        /// </summary>
        [Fact]
        public void SmartClientRequestsGetTheirBroadcasts()
        {
            Arrancar();
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_PedirDatosPaneles) { Data = "" }, null, null, null);
            // The three counts after the address match the two partitions, three zones and one
            // output created for this panel.
            Assert.True(Broadcast(ZalraLiaDefinition.BG_Paneles, ip + ";2;3;1"), string.Join(" / ", mensajes.Select(m => m.MessageId + " " + m.Data)));
            // A request with empty data is also acknowledged, once.
            Assert.True(Esperar.Hasta(() => Enviados(ZalraLiaDefinition.SC_PedirDatosPaneles_ACK).Length == 1));
            // A request naming this panel's address brings a second panel broadcast.
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_PedirDatosPaneles) { Data = ip }, null, null, null);
            Assert.True(Esperar.Hasta(() => Enviados(ZalraLiaDefinition.BG_Paneles).Length == 2));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_PedirZonasParticiones) { Data = ip }, null, null, null);
            // Partition P01 holds zones 1 to 2 and P02 holds zone 3.
            Assert.True(Broadcast(ZalraLiaDefinition.BG_RelacionZonasParticionesPanel, ip + "|P01;1-2|P02;3"));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_PedirLabelsPanel) { Data = ip }, null, null, null);
            // Partition labels come first, then zone labels, each list joined by "~".
            Assert.True(Broadcast(ZalraLiaDefinition.BG_LabelsPanel, ip + "|Ground floor~First floor|Front door~Hall~Office"));
            string[][] peticiones = { new[] { ZalraLiaDefinition.SC_PedirEstadoPanel, ZalraLiaDefinition.BG_EstadoPanel },
                                      new[] { ZalraLiaDefinition.SC_PedirEstadoParticiones, ZalraLiaDefinition.BG_EstadosParticionesPanel },
                                      new[] { ZalraLiaDefinition.SC_PedirEstadoZonas, ZalraLiaDefinition.BG_EstadosZonasPanel } };
            foreach (string[] peticion in peticiones)
            {
                int vistos; // the answers to earlier requests have all come before the list is cleared
                do { vistos = mensajes.Count; System.Threading.Thread.Sleep(1000); } while (vistos != mensajes.Count);
                // Clearing lets the next check see only answers to the request sent next.
                lock (mensajes) mensajes.Clear();
                bus.TransmitMessage(new Message(peticion[0]) { Data = ip }, null, null, null);
                // A state answer starts with the panel address and "|".
                Assert.True(Esperar.Hasta(() => Enviados(peticion[1]).Any(m => ((string)m.Data).StartsWith(ip + "|"))), peticion[0]);
            }
        }

        [Fact]
        public void EveryClientCommandIsCarriedOutAndStatesAndLogAreBroadcast()
        {
            Arrancar();
            // Sends any client command with a value; commands that affect everything get an empty
            // value.
            Action<string, string> orden = (o, v) => bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = o + "|" + ip + "|" + v }, null, null, null);
            orden(CONSTANTS.CMD_ARM_STAY, "2");
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "S"));
            // Partition states are broadcast as the address, the partition number and the state
            // name.
            Assert.True(Broadcast(ZalraLiaDefinition.BG_EstadosParticionesPanel, ip + "|2|P_ARMED_PARTIALLY"));
            orden(CONSTANTS.CMD_ARM_ALL, "");
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "A" && central.EstadoParticion(2) == "A"));
            // Arming everything also arms zone 3, which belongs to partition 2.
            Assert.True(Broadcast(ZalraLiaDefinition.BG_EstadosZonasPanel, ip + "|3|Z_ARMED"));
            orden(CONSTANTS.CMD_DISARM_ALL, "");
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "" && central.EstadoParticion(2) == ""));
            orden(CONSTANTS.CMD_ARM_STAY_ALL, "");
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "S"));
            orden(CONSTANTS.CMD_DISARM, "1");
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == ""));
            central.Ejecutar("fault A");
            // A panel fault is broadcast as the address, the fault, the panel item's name and a
            // final field.
            Assert.True(Broadcast(ZalraLiaDefinition.BG_EstadoPanel, ip + "|A|Panel " + ip + "|1"));
            int antes = central.Log.Count;
            orden(CONSTANTS.CMD_SYNCRONIZE, "");
            Assert.True(Esperar.Hasta(() => central.Log.Count > antes && central.Log.Last().EndsWith("Clock set")));
            // Asking for the last two entries gives exactly two log broadcasts.
            orden(CONSTANTS.CMD_LOG_LAST, "2");
            Assert.True(Esperar.Hasta(() => Enviados(ZalraLiaDefinition.BG_EventoLog).Length == 2));
            orden(CONSTANTS.CMD_LOG_FROM, DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm"));
            Assert.True(Esperar.Hasta(() => Enviados(ZalraLiaDefinition.BG_EventoLog).Length == 2 + central.Log.Count));
            Assert.Contains(Enviados(ZalraLiaDefinition.BG_EventoLog), m => ((string)m.Data).EndsWith("Clock set"));
        }

        [Fact]
        public void EachRuleActionChangesThePanel()
        {
            Arrancar();
            var acciones = definicion.ActionManager;
            Action<Guid, Item> ejecutar = (id, item) => acciones.ExecuteAction(id, new Collection<FQID> { item.FQID }, null);
            ejecutar(Identifiers.ArmarTodoItemId, panel);
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "A" && central.EstadoParticion(2) == "A"));
            ejecutar(Identifiers.DesarmarTodoItemId, panel);
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "" && central.EstadoParticion(2) == ""));
            // The perimeter arm is checked only through partition 2, which goes to armed stay.
            ejecutar(Identifiers.ArmadoPerimetralItemId, panel);
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "S"));
            ejecutar(Identifiers.DesarmarParticionItemId, Hijo("P02"));
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == ""));
            ejecutar(Identifiers.ArmarParticionItemId, Hijo("P02"));
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "A"));
            ejecutar(Identifiers.ArmarParcialmenteParticionItemId, Hijo("P01"));
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "S"));
            ejecutar(Identifiers.AnularZonaItemId, Hijo("Z002"));
            Assert.True(Esperar.Hasta(() => central.EstadoZona(2).Contains("B")));
            Assert.True(Esperar.Hasta(() => Hijo("Z002").MapIconKey == Identifiers.RalnotixZoneVolumetricBypassedKind));
            ejecutar(Identifiers.RestablecerZonaItemId, Hijo("Z002"));
            Assert.True(Esperar.Hasta(() => !central.EstadoZona(2).Contains("B")));
            ejecutar(Identifiers.ActivarSalidaItemId, Hijo("O001"));
            Assert.True(Esperar.Hasta(() => central.EstadoSalida(1) == "1"));
            Assert.True(Esperar.Hasta(() => Hijo("O001").MapIconKey == Identifiers.RalnotixOutputOnKind));
            ejecutar(Identifiers.DesactivarSalidaItemId, Hijo("O001"));
            Assert.True(Esperar.Hasta(() => central.EstadoSalida(1) == "0"));
        }
    }
}
