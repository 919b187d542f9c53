/*
 * Tests of the Management Client side. Each test finds an item manager by kind among the
 * definition's item nodes and their direct children. It then drives the manager's detail control
 * or sends host messages, and checks the outcome in three places: the simulated panel (central),
 * the stored item properties, or the events the host received. Effects that travel to the panel or
 * back as events are checked through Esperar.Hasta rather than at once, since they are not there
 * when the triggering call returns.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.UI;
using Message = VideoOS.Platform.Messaging.Message;
using Xunit;
using ZalraLia.Admin;

namespace ZalraLia.Tests
{
    /// <summary>
    /// Management Client: the item managers and their controls, map commands and status details.
    /// </summary>
    public class AdminTests : EventServer
    {
        /// <summary>
        /// First throws when no node of the kind is found; only top-level nodes and their direct
        /// children are searched.
        /// </summary>
        private ItemManager Manager(Guid kind)
        {
            return Program_Nodes().First(n => n.Kind == kind).ItemManager;
        }

        /// <summary>
        /// One level of children only: a kind nested two levels down is not returned.
        /// </summary>
        private System.Collections.Generic.IEnumerable<ItemNode> Program_Nodes()
        {
            return definicion.ItemNodes.Concat(definicion.ItemNodes.SelectMany(n => n.Children));
        }

        /// <summary>
        /// Find with true searches every descendant, and Single throws unless exactly one control
        /// carries the name, so names must be unique within the control.
        /// </summary>
        private static T Buscar<T>(Control control, string nombre) where T : Control
        {
            return (T)control.Controls.Find(nombre, true).Single();
        }

        /// <summary>
        /// A new item gets the TXT_ENTER_NAME placeholder as its name. Two bad saves are refused
        /// with ArgumentException and open no session. The valid save opens exactly one session and
        /// stores the IP as an item property.
        /// </summary>
        [Fact]
        public void PanelSavedThroughItsManagerIsConnectedAndBadSettingsAreRefused()
        {
            fondo.Init();
            ZalraLiaItemManager manager = (ZalraLiaItemManager)Manager(ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            ZalraLiaPanelUserControl control = (ZalraLiaPanelUserControl)manager.GenerateDetailUserControl();
            panel = manager.CreateItem(null, NuevoPanel().FQID);
            Assert.Equal(Properties.strings.TXT_ENTER_NAME, panel.Name);
            manager.FillUserControl(panel);
            control.DisplayName = "Panel";
            // 300 is above 255 for an octet, so with the port still valid the refusal comes from
            // the address and must carry the panel message.
            control.IPAddress = "127.0.0.300";
            control.Port = central.Puerto.ToString();
            control.RemoteAccessCode = "1234";
            control.IsEnabled = true;
            Assert.Equal(Properties.strings.ERR_ARGUMENT_EXCEPTION_MESSAGE_PANEL, Assert.Throws<ArgumentException>(() => manager.ValidateAndSaveUserControl()).Message);
            control.IPAddress = ip;
            control.Port = "port";
            Assert.Throws<ArgumentException>(() => manager.ValidateAndSaveUserControl());
            Assert.Equal(0, central.Sesiones);

            control.Port = central.Puerto.ToString();
            Assert.True(manager.ValidateAndSaveUserControl());
            // The session starts after the save returns, hence the wait instead of a direct check.
            Assert.True(Esperar.Hasta(() => central.Sesiones == 1));
            Assert.Equal(ip, manager.GetItems().Single(i => i.Name == "Panel").Properties[PROPERTY_NAMES.IP_ADDRESS]);
        }

        /// <summary>
        /// With MaxItems 1 the second CreateItem gives null; after MaxItems 0 creation succeeds
        /// again even though a panel exists, so 0 means no limit.
        /// </summary>
        [Fact]
        public void MaxItemsLimitsThePanelsCreated()
        {
            ZalraLiaItemManager manager = (ZalraLiaItemManager)Manager(ZalraLiaDefinition.ZalraLiaPanelIntrusionKind);
            manager.MaxItems = 1;
            Assert.NotNull(manager.CreateItem(null, NuevoPanel().FQID));
            Assert.Null(manager.CreateItem(null, NuevoPanel().FQID));
            manager.MaxItems = 0;
            Assert.NotNull(manager.CreateItem(null, NuevoPanel().FQID));
        }

        /// <summary>
        /// Creating another panel item must leave the running panel's traffic alone. A bus command
        /// of the form ARM, IP and partition number must still arm partition 1, and opening zone 1
        /// must still raise ZONA_ALARMA.
        /// </summary>
        [Fact]
        public void NewPanelItemIsNotConnectedAndLeavesTheOtherPanelsEvents()
        {
            Arrancar();
            Assert.NotNull(Manager(ZalraLiaDefinition.ZalraLiaPanelIntrusionKind).CreateItem(null, NuevoPanel().FQID));
            bus.TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = "ARM|" + ip + "|1" }, null, null, null);
            Assert.True(Esperar.Hasta(() => central.EstadoParticion(1) == "A"));
            central.Ejecutar("open 1");
            Assert.True(Esperar.Hasta(() => Eventos().Any(e => e.EventHeader.Message == Events.ZONA_ALARMA)));
        }

        /// <summary>
        /// Walks one zone through a save and a reload: type, model, alarms flag and cameras go into
        /// the item's properties as strings, and the panel's open state then changes the map icon
        /// key.
        /// </summary>
        [Fact]
        public void ZoneControlKeepsTypeModelAlarmsAndCameras()
        {
            Item camara = NuevaCamara();
            Arrancar();
            Item zona = Hijo("Z001");
            ItemManager manager = Manager(ZalraLiaDefinition.ZalraLiaZoneKind);
            // The control is placed in a shown form so its controls have window handles, as in the
            // Management Client; the item picker then posts its change notice through BeginInvoke.
            using (Form ventana = new Form())
            {
                UserControl control = manager.GenerateDetailUserControl();
                ventana.Controls.Add(control);
                ventana.Show();
                manager.FillUserControl(zona);
                ComboBox tipos = Buscar<ComboBox>(control, "comboBoxZoneType");
                Assert.Equal(new[] { "Volumetric", "MagneticContact", "Fire" }, tipos.Items.Cast<string>());
                tipos.SelectedItem = "MagneticContact";
                Buscar<CheckBox>(control, "raiseAlarms").Checked = true;
                Buscar<CheckBox>(control, "chkShowCameras").Checked = true;
                Buscar<ItemPickerUserControl>(control, "itemPickerUserControl").ItemsSelected = new System.Collections.Generic.List<Item> { camara };
                Assert.True(manager.ValidateAndSaveUserControl());
            }
            // Read from the same zona instance the manager filled, so the save is seen to write
            // into that item.
            Assert.Equal("MagneticContact", zona.Properties["DeviceType"]);
            central.Ejecutar("open 1");
            // The icon depends both on the type just saved and on the zone being open, so
            // MagneticContact plus open 1 gives the magnetic-open key.
            Assert.True(Esperar.Hasta(() => zona.MapIconKey == Identifiers.RalnotixZoneMagneticOpenKind));
            // Door was never chosen, so it is the model the manager sets for MagneticContact.
            Assert.Equal("Door", zona.Properties["ModelType"]);
            Assert.Equal("True", zona.Properties["RaiseAlarms"]);
            Assert.Equal("True", zona.Properties["ShowCameras"]);
            // One camera gives just its ObjectId as a string, with no separator.
            Assert.Equal(camara.FQID.ObjectId.ToString(), zona.Properties["AssociatedCameras"]);

            using (Form ventana = new Form())
            {
                UserControl control = manager.GenerateDetailUserControl();
                ventana.Controls.Add(control);
                ventana.Show();
                // Fetched again from Configuration so the control is filled from the stored copy,
                // not from the object the first form edited.
                manager.FillUserControl(Configuration.Instance.GetItem(zona.FQID.ObjectId, ZalraLiaDefinition.ZalraLiaZoneKind));
                Assert.Equal("MagneticContact", Buscar<ComboBox>(control, "comboBoxZoneType").SelectedItem);
                Assert.Equal("Door", Buscar<ComboBox>(control, "comboBoxZoneDeviceType").SelectedItem);
                Assert.True(Buscar<CheckBox>(control, "raiseAlarms").Checked);
                Assert.Equal(camara.FQID, Buscar<ItemPickerUserControl>(control, "itemPickerUserControl").ItemsSelected.Single().FQID);
            }
        }

        [Fact]
        public void MapBypassCommandBypassesTheZoneAndStatusDetailsListItsEvents()
        {
            Arrancar();
            // Every manager is initialised before the map commands are sent, and closed in finally
            // even when an assert fails, so no later test inherits them.
            foreach (ItemNode n in Program_Nodes()) n.ItemManager.Init();
            try
            {
                Item zona = Hijo("Z002");
                // A TriggerCommand carries the command name in Data and the target item as
                // destination. Here Z002 maps to zone 2, P02 to partition 2 and O001 to output 1
                // on the panel.
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.TriggerCommand) { Data = "BYPASS" }, zona.FQID);
                Assert.True(Esperar.Hasta(() => central.EstadoZona(2).Contains("B")));
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.TriggerCommand) { Data = "ARM" }, Hijo("P02").FQID);
                Assert.True(Esperar.Hasta(() => central.EstadoParticion(2) == "A"));
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.Control.TriggerCommand) { Data = "ACTIVATE_OUTPUT" }, Hijo("O001").FQID);
                Assert.True(Esperar.Hasta(() => central.EstadoSalida(1) == "1"));

                Assert.True(Esperar.Hasta(() => Eventos().Any(e => e.EventHeader.Message == Events.ZONA_ANULADA)));
                // The details for one zone include its own ZONA_ANULADA event and name but not the
                // PARTICION_ARMADA of partition 2, so they are limited to that item's events.
                string detalles = Manager(ZalraLiaDefinition.ZalraLiaZoneKind).GetItemStatusDetails(zona, "en-US");
                Assert.Contains(Events.ZONA_ANULADA, detalles);
                Assert.Contains(zona.Name, detalles);
                Assert.DoesNotContain(Events.PARTICION_ARMADA, detalles);
            }
            finally
            {
                foreach (ItemNode n in Program_Nodes()) n.ItemManager.Close();
            }
        }
    }
}
