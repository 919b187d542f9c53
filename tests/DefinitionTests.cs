/*
 * Checks the plug-in definition: the item tree, actions and plug-ins it registers in a Smart
 * Client environment without a licence; the private licence-validity rule, called by reflection;
 * device counting against licence limits, using items saved in the host configuration; and the
 * mapping from zone state and detector type to icon Guids. Items saved during a test are listed
 * and deleted on Dispose. Dispose also clears the licence and restores the Service environment, so
 * later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using Xunit;

namespace ZalraLia.Tests
{
    /// <summary>
    /// Plug-in registration and the licence rules it rests on.
    /// </summary>
    public class DefinitionTests : IDisposable
    {
        /// <summary>
        /// Every item saved through Guardar, kept so Dispose can delete it from the host
        /// configuration.
        /// </summary>
        private readonly List<Item> guardados = new List<Item>();

        /// <summary>
        /// Runs after each test: deletes the saved items, removes the licence and sets the
        /// environment back to Service, which the other tests assume.
        /// </summary>
        public void Dispose()
        {
            foreach (Item i in guardados) Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, i);
            Licencia.Poner(null, null);
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
        }

        /// <summary>
        /// Without a licence the tree and background plug-in are still registered, but no
        /// workspace, view item or layout plug-ins are, and the panel item manager allows no items.
        /// </summary>
        [Fact]
        public void InitWithoutLicenceRegistersTheItemTreeAndBackgroundButNoClientPlugin()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            ZalraLiaDefinition definicion = new ZalraLiaDefinition();
            definicion.Init();

            ItemNode panel = definicion.ItemNodes.Single();
            Assert.Equal(Identifiers.RalnotixPanelIntrusionKind, panel.Kind);
            Assert.IsType<Admin.ZalraLiaItemManager>(panel.ItemManager);
            // The children must be ordered zone, partition, output, because the following
            // assertions address them by index.
            Assert.Equal(new[] { Identifiers.RalnotixZoneKind, Identifiers.RalnotixPartitionKind, Identifiers.RalnotixOutputKind }, panel.Children.Select(c => c.Kind));
            Assert.Equal(new[] { "BYPASS" }, panel.Children[0].ContextMenu.Select(m => m.Command));
            Assert.Equal(new[] { "ARM", "DISARM", "ARM_STAY" }, panel.Children[1].ContextMenu.Select(m => m.Command));
            Assert.Equal(new[] { "ACTIVATE_OUTPUT", "DEACTIVATE_OUTPUT" }, panel.Children[2].ContextMenu.Select(m => m.Command));
            // Ninety-six zone icons match the ninety-six distinct zone icon Guids counted in
            // ZoneIconGuidFollowsDetectorTypeAndState.
            Assert.Equal(96, panel.Children[0].MapIconDictionary.Count);
            Assert.Equal(8, panel.Children[1].MapIconDictionary.Count);
            Assert.Equal(3, panel.Children[2].MapIconDictionary.Count);
            Assert.NotNull(panel.MapIcon);
            Assert.True(ZalraLiaDefinition.DeviceEvents.ContainsKey("Zone"));

            Assert.Single(definicion.BackgroundPlugins);
            definicion.BackgroundPlugins[0].Init();
            definicion.BackgroundPlugins[0].Close(); // the host closes it at shutdown
            // Ten action definitions, the same ten that EachRuleActionChangesThePanel runs one by
            // one.
            Assert.Equal(10, definicion.ActionManager.GetActionDefinitions().Count);
            Assert.Empty(definicion.WorkSpacePlugins);
            Assert.Empty(definicion.ViewItemPlugins);
            Assert.Empty(definicion.ViewLayouts);
            Assert.Equal(0, ((Admin.ZalraLiaItemManager)panel.ItemManager).MaxItems);
            Assert.False(definicion._LicenciaActiva);
            // Closing the definition empties its item nodes.
            definicion.Close();
            Assert.Empty(definicion.ItemNodes);
        }

        /// <summary>
        /// Calls the private verificarLicenciaValida on a fresh definition through reflection and
        /// returns its result.
        /// </summary>
        private static bool Verificar(CyreRia.CyreRia lic)
        {
            MethodInfo m = typeof(ZalraLiaDefinition).GetMethod("verificarLicenciaValida", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)m.Invoke(new ZalraLiaDefinition(), new object[] { lic });
        }

        /// <summary>
        /// A temporary licence counts its days inclusively: with 30 active days, a creation date
        /// exactly 30 days back is still valid and 31 days back is not.
        /// </summary>
        [Fact]
        public void LicenceIsValidWhenActivatedAndPermanentOrWithinItsDays()
        {
            CyreRia.CyreRia lic = Licencia.Nueva();
            Assert.True(Verificar(lic));
            Assert.False(Verificar(null));
            lic.Activada = false;
            Assert.False(Verificar(lic));
            lic.Activada = true;
            lic.Temporal = true;
            lic.NumDiasActivo = 30;
            lic.CreateDateTime = DateTime.Today.AddDays(-30);
            Assert.True(Verificar(lic));
            lic.CreateDateTime = DateTime.Today.AddDays(-31);
            Assert.False(Verificar(lic));
        }

        /// <summary>
        /// Marks the item enabled or disabled, gives it a loopback IPAddress, saves it under the
        /// plug-in id and records it for cleanup.
        /// </summary>
        private Item Guardar(Item item, bool activo)
        {
            item.Enabled = activo;
            item.Properties["IPAddress"] = "127.0.0.99";
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, item);
            guardados.Add(item);
            return item;
        }

        /// <summary>
        /// A panel is saved with an empty parent id, as a top-level item.
        /// </summary>
        private Item Panel(bool activo, string nombre)
        {
            return Guardar(new Item(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), nombre, FolderType.No, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind), activo);
        }

        /// <summary>
        /// A zone's parent id is its panel's ObjectId, which links it to that panel for counting.
        /// </summary>
        private Item Zona(Item panel, bool activo)
        {
            return Guardar(new Item(EnvironmentManager.Instance.MasterSite.ServerId, panel.FQID.ObjectId, Guid.NewGuid(), "Z001", FolderType.No, ZalraLiaDefinition.ZalraLiaZoneKind), activo);
        }

        /// <summary>
        /// Panel A is enabled with two enabled zones and one disabled zone, and panel B is disabled
        /// with one enabled zone; the counts below show which of these are included.
        /// </summary>
        [Fact]
        public void CheckDevicesCountHoldsThePanelAndDeviceLimits()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Service;
            Item p1 = Panel(true, "A");
            Zona(p1, true);
            Zona(p1, true);
            Zona(p1, false);
            Item p2 = Panel(false, "B");
            Zona(p2, true);

            // A licence of zero panels and zero devices always passes, so zero here means no
            // limit.
            Licencia.Poner(null, Licencia.Nueva(0, 0));
            Assert.True(ZalraLiaDefinition.CheckDevicesCount("Zone"));
            Licencia.Poner(null, Licencia.Nueva(1, 2));
            Assert.False(ZalraLiaDefinition.CheckDevicesCount("Zone"));      // 2 devices of 2: the limit reached
            Licencia.Poner(null, Licencia.Nueva(1, 3));
            Assert.True(ZalraLiaDefinition.CheckDevicesCount("Zone"));       // 2 devices of 3: one more fits
            // Naming panel B adds it to the count even though it is disabled.
            Assert.False(ZalraLiaDefinition.CheckDevicesCount("Zone", "B")); // panel B counted: 2 panels of 1
            Licencia.Poner(null, Licencia.Nueva(2, 3));
            Assert.False(ZalraLiaDefinition.CheckDevicesCount("Zone", "B")); // 3 devices of 3
            Licencia.Poner(null, Licencia.Nueva(0, 4));
            // With no panel limit and four devices, the three counted zones leave room for one
            // more.
            Assert.True(ZalraLiaDefinition.CheckDevicesCount("Zone", "B"));
        }

        /// <summary>
        /// The eight states combined with every detector type must give ninety-six distinct Guids,
        /// exactly the Identifiers fields named RalnotixZone other than the kind itself.
        /// </summary>
        [Fact]
        public void ZoneIconGuidFollowsDetectorTypeAndState()
        {
            ZoneStatus[] estados = { ZoneStatus.Unknown, ZoneStatus.Ready, ZoneStatus.Armed, ZoneStatus.Alarmed, ZoneStatus.Bypassed, ZoneStatus.Open, ZoneStatus.Tamper, ZoneStatus.Trouble };
            DetectorTypes[] tipos = (DetectorTypes[])Enum.GetValues(typeof(DetectorTypes));
            HashSet<Guid> iconos = new HashSet<Guid>(tipos.SelectMany(t => estados.Select(e => RalnotixIconManager.GetZoneIconGuid(e, t))));
            Assert.Equal(96, iconos.Count);
            Assert.True(iconos.SetEquals(typeof(Identifiers).GetFields().Where(f => f.Name.StartsWith("RalnotixZone") && f.Name != "RalnotixZoneKind").Select(f => (Guid)f.GetValue(null))));
            // The uppercase status values and the string detector type reach the same table; a
            // null type yields the volumetric icon.
            Assert.Equal(Identifiers.RalnotixZoneMagneticInAlarmKind, RalnotixIconManager.GetZoneIconGuid(ZoneStatus.INALARM, "MagneticContact"));
            Assert.Equal(Identifiers.RalnotixZonePanicTamperedKind, RalnotixIconManager.GetZoneIconGuid(ZoneStatus.TAMPER, "PanicButton"));
            Assert.Equal(Identifiers.RalnotixZoneVolumetricBypassedKind, RalnotixIconManager.GetZoneIconGuid(ZoneStatus.BYPASSED, null));
            Assert.Equal(Identifiers.RalnotixZoneTemperatureUnknownKind, RalnotixIconManager.GetZoneIconGuid(ZoneStatus.UNKNOWN, "Temperature"));
        }
    }
}
