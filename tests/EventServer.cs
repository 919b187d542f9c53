using System;
using System.Collections.Generic;
using System.Linq;
using RalnotixPanel;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// The plug-in as the Event Server starts it on the host stand-in, in the licensed state that the
    /// test sets itself, with a panel item pointing at the panel stand-in on a loopback address; it
    /// keeps what the plug-in sends to the host.
    /// </summary>
    public abstract class EventServer : IDisposable
    {
        private static int siguienteIP = 20;
        protected readonly string ip = "127.0.0." + siguienteIP++;
        protected readonly CentralSimulada central;
        protected readonly ZalraLiaDefinition definicion = new ZalraLiaDefinition();
        protected BackgroundPlugin fondo;
        protected Item panel;
        protected readonly List<Message> mensajes = new List<Message>();
        protected readonly List<Item> estados = new List<Item>();
        private readonly List<object> receptores = new List<object>();
        private readonly List<object> filtros = new List<object>();
        protected readonly MessageCommunication bus;

        protected EventServer(int dispositivos = 0)
        {
            central = new CentralSimulada(ip, 0, 9999, "1234", Config.Panel);
            central.Start();
            // The environment must be Service before Init, and the licence is set on the
            // definition after Init.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            definicion.Init();
            Licencia.Poner(definicion, Licencia.Nueva(0, dispositivos));
            // Only new-event and new-alarm commands are captured from the host.
            foreach (string id in new[] { MessageId.Server.NewEventCommand, MessageId.Server.NewAlarmCommand })
                receptores.Add(EnvironmentManager.Instance.RegisterReceiver(Guardar, new MessageIdFilter(id)));
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            bus = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            // Each public field of MilestoneMessages holds a communication id, and every one is
            // captured into mensajes.
            foreach (var f in typeof(TORDABEX.Ralnotix.Common.Definitions.Messages.MilestoneMessages).GetFields())
                filtros.Add(bus.RegisterCommunicationFilter(Guardar, new CommunicationIdFilter((string)f.GetValue(null))));
            EventServerControl.Instance.ItemStatusChangedEvent += Estado;
            // The background plug-in is fetched here but not started, so a test can save items or
            // add cameras first.
            fondo = definicion.BackgroundPlugins.Single();
        }

        /// <summary>
        /// Records a message under the lock shared with Enviados and the tests that clear the list;
        /// returns null.
        /// </summary>
        private object Guardar(Message m, FQID destino, FQID origen)
        {
            lock (mensajes) mensajes.Add(m);
            return null;
        }

        private void Estado(object sender, Item item)
        {
            lock (estados) estados.Add(item);
        }

        protected Item NuevoPanel(bool activo = true)
        {
            Item item = new Item(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), "Panel " + ip, FolderType.No, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind) { Enabled = activo };
            item.Properties["IPAddress"] = ip;
            item.Properties["Port"] = central.Puerto.ToString();
            item.Properties["RemoteAccessCode"] = "1234";
            return item;
        }

        /// <summary>Saves the panel item, starts the background plug-in and waits until the panel's items are named.</summary>
        protected void Arrancar()
        {
            panel = NuevoPanel();
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, panel);
            fondo.Init();
            // A name containing "(" shows the panel label has been appended, as in "Z003
            // (Office)", so the wait covers both item creation and naming.
            Assert.True(Esperar.Hasta(() => Hijo("Z003") != null && Hijo("Z003").Name.Contains("(") && Hijo("O001") != null && Hijo("O001").Name.Contains("(")), "panel items not created");
        }

        /// <summary>A camera saved in the host's configuration.</summary>
        protected static Item NuevaCamara()
        {
            Item camara = new Item(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), "Camera 1", FolderType.No, Kind.Camera);
            Configuration.Instance.SaveItemConfiguration(Guid.NewGuid(), camara);
            return camara;
        }

        /// <summary>
        /// Children are named as the id plus a label, so a prefix such as "Z001" finds the item
        /// whatever its label.
        /// </summary>
        protected Item Hijo(string prefijo)
        {
            return panel.GetChildren().FirstOrDefault(i => i.Name.StartsWith(prefijo));
        }

        protected Message[] Enviados(string id)
        {
            lock (mensajes) return mensajes.Where(m => m.MessageId == id).ToArray();
        }

        protected AnalyticsEvent[] Eventos()
        {
            return Enviados(MessageId.Server.NewEventCommand).Select(m => (AnalyticsEvent)m.Data).ToArray();
        }

        /// <summary>
        /// Waits until some captured message with the id carries exactly this string.
        /// </summary>
        protected bool Broadcast(string id, string datos)
        {
            return Esperar.Hasta(() => Enviados(id).Any(m => (m.Data as string) == datos));
        }

        /// <summary>
        /// Deletes the children of the first configured panel item through the item manager before
        /// closing the definition.
        /// </summary>
        public virtual void Dispose()
        {
            fondo.Close();
            EventServerControl.Instance.ItemStatusChangedEvent -= Estado;
            foreach (object r in receptores) EnvironmentManager.Instance.UnRegisterReceiver(r);
            foreach (object f in filtros) bus.UnRegisterCommunicationFilter(f);
            foreach (Item i in Configuration.Instance.GetItemsByKind(ZalraLiaDefinition.ZalraLiaPanelIntrusionKind)[0].GetChildren())
                definicion.ItemNodes[0].ItemManager.DeleteItem(i);
            definicion.Close();
            Licencia.Poner(null, null);
            central.Stop();
        }
    }
}
