/*
 * Defines the intrusion-panel plugin for the VideoOS platform. The static constructor loads the
 * tree images. Init then loads settings and the UI culture and reads the device-event list. It
 * builds the panel item tree with zone, partition and output children, and reads and verifies the
 * signed licence file that sits beside the assembly. Client workspace, view item and layout
 * plugins are added only when that licence passes, while the background plugin and rule action
 * manager are always created. CheckDevicesCount reads the licence object that Init stores in
 * MyLicenseManager, so its result is meaningful only after Init; NewDetails turns recent alarm
 * events for an item into XML.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Config;
using VideoOS.Platform.Proxy.AlarmClient;
using VideoOS.Platform.Proxy.Connection;
using TORDABEX.Core;
using VideoOS.Platform.Background;
using VideoOS.Platform.RuleAction;
using System.Diagnostics;
using System.Configuration;
using System.Runtime.Remoting.Activation;
using System.Reflection;
using System.Data;
using ZalraLia.Admin;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TORDABEX.Ralnotix.Common.Definitions.Messages;


namespace ZalraLia
{
    /// <summary>
    /// Holds the platform-facing lists as instance fields and the licence, images, identifiers and
    /// context menus as statics, so item managers and helpers can reach them without an instance.
    /// </summary>
    public class ZalraLiaDefinition : PluginDefinition
    {
        public static string VERSION_STRING = "1.25.0321";
        /// <summary>
        /// Maps a string key to a test run against the licence object; the table starts empty and
        /// entries are looked up by exact key.
        /// </summary>
        public static Dictionary<string, Func<CyreRia.CyreRia, bool>> CheckEnabledOf = new Dictionary<string, Func<CyreRia.CyreRia, bool>>();

        /// <summary>
        /// Kind and plugin identifiers come from the shared Identifiers class, so item kinds agree
        /// with any other code that reads the same values.
        /// </summary>
        internal static Guid ZalraLiaPluginId = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPluginId;
        internal static Guid ZalraLiaPanelIntrusionKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPanelIntrusionKind;

        /// <summary>
        /// The identifiers below are fixed literals, unlike the ones taken from Identifiers above.
        /// </summary>
        internal static Guid ZalraLiaSidePanel = new Guid("db022719-7ca0-457d-a956-9ccca813f9d8");
        internal static Guid ZalraLiaViewItemPlugin = new Guid("32f62314-58ba-4b94-8fef-7e91546abe2b");
        internal static Guid ZalraLiaSettingsPanel = new Guid("126644d7-8057-4f6c-8262-000f9e681a0f");
        internal static Guid ZalraLiaBackgroundPluginId = new Guid("307908c9-ba3b-43bb-8619-cc3e0109800c");

        internal static Guid ZalraLiaWorkSpacePluginId = new Guid("284c1faa-4673-424a-ab21-cbedbb688337");
        internal static Guid ZalraLiaWorkSpaceViewItemPluginId = new Guid("684ffb9b-4fbe-4f07-a218-5008ca5b8401");
        internal static Guid ZalraLiaTabPluginId = new Guid("0e619788-13ed-4bbb-8eea-d09eb4fe50cc");
        internal static Guid ZalraLiaViewLayoutId = new Guid("80b192f9-a355-48d7-aa7c-ddacf9458fff");
        internal static Guid ZalraLiaWorkSpaceToolbarPluginId = new Guid("22222222-2222-2222-2222-222222222223");
        internal static Guid ZalraLiaViewItemToolbarPluginId = new Guid("33333333-3333-3333-3333-333333333334");
        internal static Guid ZalraLiaToolsOptionDialogPluginId = new Guid("44444444-4444-4444-4444-444444444445");

        /// <summary>
        /// Partition state kinds act as keys of the partition map-icon dictionary built in Init, so
        /// each must be distinct for Dictionary.Add not to throw.
        /// </summary>
        internal static Guid ZalraLiaZoneKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixZoneKind;
        internal static Guid ZalraLiaPartitionKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionKind;
        internal static Guid ZalraLiaPartitionNotReadyKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionNotReadyKind;
        internal static Guid ZalraLiaPartitionReadyKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionReadyKind;
        internal static Guid ZalraLiaPartitionArmedKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionArmedKind;
        internal static Guid ZalraLiaPartitionArmedPartiallyKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionArmedPartiallyKind;
        internal static Guid ZalraLiaPartitionTroubleKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionTroubleKind;
        internal static Guid ZalraLiaPartitionInAlarmKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionInAlarmKind;
        internal static Guid ZalraLiaPartitionInProgressKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixPartitionInProgressKind;
        internal static Guid ZalraLiaOutputKind = TORDABEX.Ralnotix.Common.Definitions.Identifiers.RalnotixOutputKind;


        /// <summary>
        /// Message identifiers copied from the shared messages definitions, so plugin code and the
        /// background side use the same strings.
        /// </summary>
        internal static string BG_EventoLog = MilestoneMessages.BG_EventoLog;
        internal static string BG_ErrorCode = MilestoneMessages.BG_ErrorCode;
        internal static string BG_Paneles = MilestoneMessages.BG_Paneles;
        internal static string BG_ParticionesPanel = MilestoneMessages.BG_ParticionesPanel;
        internal static string BG_ZonasPanel = MilestoneMessages.BG_ZonasPanel;
        internal static string BG_EstadoPanel = MilestoneMessages.BG_EstadoPanel;
        internal static string BG_EstadosParticionesPanel = MilestoneMessages.BG_EstadosParticionesPanel;
        internal static string BG_EstadosZonasPanel = MilestoneMessages.BG_EstadosZonasPanel;
        internal static string BG_RelacionZonasParticionesPanel = MilestoneMessages.BG_RelacionZonasParticionesPanel;
        internal static string BG_LabelsPanel = MilestoneMessages.BG_LabelsPanel;

        internal static string BG_ZoneAlarm = MilestoneMessages.BG_ZoneAlarm;
        internal static string BG_ZoneStandby = MilestoneMessages.BG_ZoneStandby;



        /// <summary>
        /// Request message identifiers, paired with the BG_ message identifiers above.
        /// </summary>
        internal static string SC_PedirDatosPaneles = MilestoneMessages.SC_PedirDatosPaneles;
        internal static string SC_PedirDatosPaneles_ACK = MilestoneMessages.SC_PedirDatosPaneles_ACK;
        internal static string SC_PedirEstadoPanel = MilestoneMessages.SC_PedirEstadoPanel;
        internal static string SC_PedirEstadoParticiones = MilestoneMessages.SC_PedirEstadoParticiones;
        internal static string SC_PedirEstadoZonas = MilestoneMessages.SC_PedirEstadoZonas;
        internal static string SC_PedirZonasParticiones = MilestoneMessages.SC_PedirZonasParticiones;
        internal static string SC_EnviarComando = MilestoneMessages.SC_EnviarComando;

        internal static string SC_PedirLabelsPanel = MilestoneMessages.SC_PedirLabelsPanel;

        /// <summary>
        /// A composite format pattern whose only placeholder has index 1, so a string.Format call
        /// with it must pass at least two arguments or it throws FormatException.
        /// </summary>
        public static string IconsPattern { get; internal set; } = "__{1}__";

        /// <summary>
        /// Init fills this from the embedded certificate resource and passes it as the verification
        /// key when the licence file is parsed.
        /// </summary>
        byte[] _certPubicKeyData;

        /// <summary>
        /// Shared by every instance and filled once by the static constructor before any instance
        /// exists.
        /// </summary>
        protected internal static Image _topTreeNodeImage;
        protected internal static Image _PanelTreeNodeImage;
        protected internal static Image _PartitionTreeNodeImage;
        protected internal static Image _ZoneTreeNodeImage;
        protected internal static Image _OutputTreeNodeImage;

        /// <summary>
        /// Runs once, before first use of the class, so tree images exist before Init builds the
        /// item nodes that take them.
        /// </summary>
        static ZalraLiaDefinition()
        {
            _topTreeNodeImage = ZalraLia.Properties.Resources.logoTORDABEX_letras_peq;
            // Asks the icon resource for its 16×16 image and turns it into a bitmap, because tree
            // nodes take an Image.
            _PanelTreeNodeImage = new Icon(ZalraLia.Properties.Resources.PanelMap, 16, 16).ToBitmap();
            _PartitionTreeNodeImage = ZalraLia.Properties.Resources.logoTORDABEX_Circulo;
            _ZoneTreeNodeImage = new Icon(ZalraLia.Properties.Resources.ZoneMap, 16, 16).ToBitmap();
            _OutputTreeNodeImage = ZalraLia.Properties.Resources.SwitchOutput;

        }

        public byte[] CertificatePublicKeyData { private get; set; }
        /// <summary>
        /// Set by Init only when the licence file exists; CheckDevicesCount and other static code
        /// read it from here.
        /// </summary>
        public static CyreRia.CyreRia MyLicenseManager { get; private set; }
        public static TORDABEX.Core.Entities.Generic DeviceEvents { get; set; } // 20-03-14 (v1.24) añadido listado de eventos de los dispositivos

        /// <summary>
        /// Decides whether one more device may be enabled. Zero or a negative NumDevices means
        /// unlimited and returns true. Otherwise a positive NumPaneles is checked against the panel
        /// count first, and then enabled devices are counted against NumDevices. thispanel lets a
        /// panel that is still disabled count as active while it is being enabled.
        /// </summary>
        public static bool CheckDevicesCount(string thisKind, string thispanel = "")
        {
            var lic = MyLicenseManager;
            string src = "CheckDevicesCount-" + thisKind;
            TORDABEX.Core.Globals.LogIt(false, src, $"Licensed zones: {lic.NumDevices}", 2);
            TORDABEX.Core.Globals.LogIt(false, src, $"Licensed panels: {lic.NumPaneles}", 2);
            if (lic.NumDevices < 1) // ilimitadas  zonas
                return true;

            // Takes only enabled items of the panel kind; disabled ones add nothing to either
            // count.
            var paneles = VideoOS.Platform.Configuration.Instance.GetItemsByKind(ZalraLiaPanelIntrusionKind).Where(i => i.Enabled).ToList();
            // Keeps each child of those items that is enabled or named thispanel. Example:
            // NumPaneles 2, two enabled panels plus a disabled one named in thispanel gives 3, and
            // the next check returns false.
            var panelsenabled = paneles.SelectMany(p => p.GetChildren(), (p, pan) => new { p, pan }).Where(a => a.pan.Enabled || a.pan.Name == thispanel).Select(a => a.pan).ToList();

            TORDABEX.Core.Globals.LogIt(false, " > CheckDevicesCount", $"Panels active:{panelsenabled.Count}", 2);
            // A NumPaneles of zero or less skips the panel limit, while the device limit below
            // still applies.
            if (lic.NumPaneles > 0 && lic.NumPaneles < panelsenabled.Count())
                return false;            

            // Counts only enabled children of the panels kept above, so disabled zones, partitions
            // or outputs use no licence.
            var devices = panelsenabled.SelectMany(p => p.GetChildren(), (p, x) => new { p, x }).Where(a => a.x.Enabled).Select(a => a.x);
            int count = devices.Count();

            TORDABEX.Core.Globals.LogIt(false, src, $"Used devices: {count}", 2);
            // The device being enabled is not counted yet. With NumDevices = 16, using 15 devices
            // passes and using 16 fails.
            bool retorno = count < lic.NumDevices;
            // The message box appears only in the Administration environment; elsewhere the method
            // just returns false.
            if (!retorno && EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration) // 20-20-09 (v1.24) añadido notificación de uso de licencias
                MessageBox.Show(TORDABEX.Core.Globals.Traduce("DeviceNoLicense", "No more licenses left to enable other device"), TORDABEX.Core.Globals.Traduce("LicControl", "License control"), MessageBoxButtons.OK);
            return retorno;
        }

        /// <summary>
        /// Reads one appSettings key from the .config file of this assembly, not of the host
        /// process. It returns false when the key is absent or the configuration cannot be loaded.
        /// When the file has no appSettings entries at all, it returns true with an empty string,
        /// which is why callers also test IsNullOrEmpty.
        /// </summary>
        public static bool TryReadSetting(string key, out string value)
        {
            try
            {
                System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string result = String.Empty;
                if (config != null && config.AppSettings != null && config.AppSettings.Settings != null && config.AppSettings.Settings.Count > 0)
                {
                    // Uses the indexer result with null checks, so a missing key yields the
                    // sentinel text instead of throwing.
                    result += config.AppSettings.Settings[key]?.Value ?? "Not found";
                }
                if (result == "Not found")
                {
                    value = null;
                    return false;
                }
                value = result;
                return true;
            }
            catch (ConfigurationErrorsException)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// The order of steps matters. Settings and the calling assembly are set before the first
        /// log call, and the UI culture is set before the resource strings are read for menus and
        /// node names. The item nodes exist before the licence step, which may set MaxItems on the
        /// first node.
        /// </summary>
        public override void Init()
        {
            // Logging and setting lookups in Globals use these values, so they are set before
            // anything else in Init.
            Globals.CallingAssembly = Assembly.GetExecutingAssembly();
            Globals.LoadSettingsFromConfig(Assembly.GetExecutingAssembly().Location);
            Globals.LogIt(false, GetType().Name, "Loading config from: " + Assembly.GetExecutingAssembly().Location, 2);
            Globals.LogIt(false, GetType().Name, "Assembly name: " + Globals.CallingAssembly.GetName().Name, 2);

            // Falls back to the thread's current UI culture when BackgroundLanguage is absent or
            // empty.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (TryReadSetting("BackgroundLanguage", out var bgLangKey) && !string.IsNullOrEmpty(bgLangKey))
            {
                culture = new System.Globalization.CultureInfo(bgLangKey);
            }
            // Generated resource strings read through Properties.strings follow this culture, so
            // the labels below come out in the configured language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            // 20-03-14 (v1.24) añadido listado de eventos
            try
            {
                // MySetting is given this path as the default, so a deviceeventsfile setting
                // overrides the file next to the plugin.
                string eventFilePath = Globals.MyPath + "DeviceEvents.json";
                DeviceEvents = global::TORDABEX.Core.Entities.Generic.FromFile(Globals.MySetting("deviceeventsfile", eventFilePath));
                Globals.LogIt(false, " > ZalraLiaDefinition", $"DEVICE EVENTS file:{eventFilePath}:[{DeviceEvents.Count}]", 2);              
            }
            catch (Exception ex)
            {
                Globals.LogIt(true, " > ZalraLiaDefinition", "DEVICE EVENTS JSON ERROR", 2);
                Globals.LogIt(false, " > ZalraLiaDefinition", "EXCEPCION " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
            }

            // One list shared by the panel, zone, partition and output nodes, so each grants the
            // same Manage and Read actions.
            List<SecurityAction> securityActions = new List<SecurityAction>
            {
                new SecurityAction("GENERIC_WRITE", "Manage"),
                new SecurityAction("GENERIC_READ", "Read")
            };

            // The zone menu has a single entry whose label joins the bypass and unbypass texts
            // with a slash, and both map to the one bypass command.
            _ZoneCM = new Collection<MapAlarmContextMenu>()
            {
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_BYPASS+"/"+ ZalraLia.Properties.strings.CMD_MENU_UNBYPASS,CONSTANTS.CMD_BYPASS)
            };

            _PartitionCM = new Collection<MapAlarmContextMenu>()
            {
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_ARM,CONSTANTS.CMD_ARM),
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_DISARM,CONSTANTS.CMD_DISARM),
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_ARM_PARTIALLY,CONSTANTS.CMD_ARM_STAY)
            };

            _OutputCM = new Collection<MapAlarmContextMenu>()
            {
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_ACTIVATE,CONSTANTS.CMD_ACTIVATE_OUTPUT),
                new MapAlarmContextMenu(ZalraLia.Properties.strings.CMD_MENU_DEACTIVATE,CONSTANTS.CMD_DEACTIVATE_OUTPUT)
            };


            // Map icons are keyed by item kind: zone and output icons come from the icon manager,
            // and partition icons are keyed by the partition state kinds below.
            Dictionary<Guid, Icon> zoneIcons = RalnotixIconManager.GetZoneDictionary();
            Dictionary<Guid, Icon> partitionIcons = new Dictionary<Guid, Icon>();
            partitionIcons.Add(ZalraLiaPartitionKind, ZalraLia.Properties.Resources.Particion_Gris1);
            partitionIcons.Add(ZalraLiaPartitionInAlarmKind, ZalraLia.Properties.Resources.Particion_Roja1);
            partitionIcons.Add(ZalraLiaPartitionArmedKind, ZalraLia.Properties.Resources.Particion_Naranja1);
            partitionIcons.Add(ZalraLiaPartitionArmedPartiallyKind, ZalraLia.Properties.Resources.Particion_Verde_Naranja1);
            partitionIcons.Add(ZalraLiaPartitionNotReadyKind, ZalraLia.Properties.Resources.Particion_Rojo_Oscuro1);
            partitionIcons.Add(ZalraLiaPartitionReadyKind, ZalraLia.Properties.Resources.Particion_Verde1);
            partitionIcons.Add(ZalraLiaPartitionTroubleKind, ZalraLia.Properties.Resources.Particion_Amarillo1);
            partitionIcons.Add(ZalraLiaPartitionInProgressKind, ZalraLia.Properties.Resources.Particion_InProgress);
            Dictionary<Guid, Icon> outputIcons = RalnotixIconManager.GetOutputDictionary();


            // The panel node must stay first in this list, because the Administration branch below
            // casts _itemNodes[0].ItemManager to ZalraLiaItemManager.
            _itemNodes = new List<ItemNode> {
                new ItemNode(ZalraLiaPanelIntrusionKind, Guid.Empty, ZalraLia.Properties.strings.DIC_PANEL, _PanelTreeNodeImage, ZalraLia.Properties.strings.LBL_ITEMNODE_PANELS, _PanelTreeNodeImage, Category.AccessControl, true, ItemsAllowed.Many,
                    new ZalraLiaItemManager(this, ZalraLiaPanelIntrusionKind), new List<ItemNode>() {
                        new ItemNode(ZalraLiaZoneKind, ZalraLiaPanelIntrusionKind, ZalraLia.Properties.strings.DIC_ZONE, _ZoneTreeNodeImage, ZalraLia.Properties.strings.DIC_ZONES, _ZoneTreeNodeImage, Category.AccessControl, true, ItemsAllowed.Many, new ZalraLiaZoneItemManager(ZalraLiaZoneKind))
                        {
                            // Zones, partitions and outputs are child nodes of the panel kind,
                            // each with its own item manager, icon map and context menu.
                            SecurityActions = securityActions,
                            MapIconDictionary = zoneIcons,
                            ContextMenu = _ZoneCM                                
                        },
                        new ItemNode(ZalraLiaPartitionKind, ZalraLiaPanelIntrusionKind, ZalraLia.Properties.strings.DIC_PARTITION, _PartitionTreeNodeImage, ZalraLia.Properties.strings.DIC_PARTITIONS, _PartitionTreeNodeImage, Category.AccessControl, true, ItemsAllowed.Many, new ZalraLiaPartitionItemManager(ZalraLiaPartitionKind))
                        {
                            SecurityActions = securityActions,
                            MapIconDictionary = partitionIcons,
                            ContextMenu = _PartitionCM
                        },
                       new ItemNode(ZalraLiaOutputKind, ZalraLiaPanelIntrusionKind, ZalraLia.Properties.strings.DIC_OUTPUT, _OutputTreeNodeImage, ZalraLia.Properties.strings.DIC_OUTPUTS, _OutputTreeNodeImage, Category.AccessControl, true, ItemsAllowed.Many, new ZalraLiaOutputItemManager(ZalraLiaOutputKind))
                       {
                            SecurityActions = securityActions,
                            MapIconDictionary = outputIcons,
                            ContextMenu = _OutputCM
                       }
                    }, null )
                {
                    // The panel node uses one fixed map icon, not a dictionary, so its map look
                    // does not change with state.
                    SecurityActions = securityActions,
                    MapIcon = ZalraLia.Properties.Resources.PanelMap
                }
             };

            // Start values for the case where no licence file is found or parsing throws; lic
            // stays null then.
            CyreRia.CyreRia lic = null;
            string licDesc = string.Empty;
            QLicense.LicenseStatus licstatus = QLicense.LicenseStatus.UNDEFINED;

            try
            {
                var myAssembly = Assembly.GetExecutingAssembly();
                using (MemoryStream stream = new MemoryStream())
                {
                    // The certificate is an embedded resource, so it travels inside the assembly
                    // and needs no separate file.
                    myAssembly.GetManifestResourceStream("ZalraLia.Admin.LicenseVerify.cer").CopyTo(stream);
                    _certPubicKeyData = stream.ToArray();
                }

                string licFilePath = myAssembly.Location;
                // Keeps everything up to and including the last directory separator and adds the
                // licence file name. Example: "C:\P\Z\ZalraLia.dll" becomes "C:\P\Z\licencia.lic".
                licFilePath = licFilePath.Substring(0, licFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1) + "licencia.lic";

                if (File.Exists(licFilePath))
                {
                   // The parser returns a base entity that is cast to the licence type; status and
                   // description come back through out parameters.
                   lic = (CyreRia.CyreRia)(QLicense.LicenseEntity)QLicense.LicenseHandler.ParseLicenseFromBASE64String(typeof(CyreRia.CyreRia), File.ReadAllText(licFilePath), _certPubicKeyData, out licstatus, out licDesc);
                    MyLicenseManager = lic;
                }
                else
                {
                    // Without a file the status is forced to INVALID, and MyLicenseManager is not
                    // assigned.
                    licstatus = QLicense.LicenseStatus.INVALID;
                    licDesc = "El plugin no está activado.";

                }

                // Only a VALID status copies the licence figures into the public fields; any other
                // status leaves them at their defaults.
                switch (licstatus)
                {
                    case QLicense.LicenseStatus.VALID:
                        _Licenciado = lic.Activada;
                        _NumPanelesLicenciados = lic.NumPaneles;
                        _NumDevicesLicenciados = lic.NumDevices;
                        _FechaCreacion = lic.CreateDateTime;
                        _DiasActiva = lic.NumDiasActivo;
                        // Activation, expiry and extra validation go through the same check used
                        // after this block.
                        _LicenciaActiva = verificarLicenciaValida(lic);
                        Globals.LogIt(false, " > ZalraLiaDefinition (" + EnvironmentManager.Instance.EnvironmentType.ToString() + ")", "LICENCIA VALIDA", 2);
                        break;

                    default:
                        // Failures are logged only in the Service environment; other environments
                        // stay silent here.
                        if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Service)
                        Globals.LogIt(true, " > ZalraLiaDefinition", "NO SE HA PODIDO VALIDAR LA LICENCIA. Status=" + licstatus.ToString() + " Description=" + licDesc, 2);

                        break;
                }
            }
            catch (Exception ex)
            {
                // In the Service environment the exception is logged; elsewhere it is shown in a
                // message box, and Init carries on in both cases.
                if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Service)
                Globals.LogIt(true, " > ZalraLiaDefinition", "EXCEPCION " + ex.GetType().ToString() + " - " + ex.Message + " | " + ex.StackTrace, 2);
                else MessageBox.Show("ERROR" + Environment.NewLine + ex.GetType().ToString() + " | " + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Checked again outside the switch so the decision also covers the no-file and
            // exception paths, where lic is null.
            if (verificarLicenciaValida(lic))
            {
                // Workspace, view item and layout plugins are registered only in Smart Client and
                // only with a passing licence.
                if (VideoOS.Platform.EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
                {
                    _workSpacePlugins.Add(new ZalraLia.Client.ZalraLiaWorkSpacePlugin(this));
                    _viewItemPlugins.Add(new ZalraLia.Client.ZalraLiaViewItemPlugin(this));
                    _viewLayouts.Add(new ZalraLia.Client.ZalraLiaViewLayout());
                }
                if (VideoOS.Platform.EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
                {
                    ((ZalraLiaItemManager)_itemNodes[0].ItemManager).MaxItems = lic.NumPaneles;
                }
            }
            else
                Globals.LogIt(false, " > ZalraLia Definition", " verificarLicenciaValida == false", 2);

            // Created whatever the licence result, so the background plugin and rule actions are
            // always registered.
            ZalraLiaBackgroundPlugin = new Background.ZalraLiaBackgroundPlugin(this);
            _backgroundPlugins.Add(ZalraLiaBackgroundPlugin);
            _ZalraLiaRuleActionManager = new Background.ZalraLiaRuleActionManager(this);

        }

        /// <summary>
        /// Returns false for a missing or inactive licence and true for a permanent one. A
        /// temporary licence expires once its creation date is more than NumDiasActivo days back.
        /// Example: 30 days, created 31 days ago, gives false; created exactly 30 days ago, the
        /// dates are equal, so it falls through to the extra validation.
        /// </summary>
        private bool verificarLicenciaValida(CyreRia.CyreRia lic)
        {
            if (lic == null) return false;
            if (!lic.Activada) return false;
            if (!lic.Temporal) return true;
            // Compares dates only, so the time of day at creation has no effect.
            if (DateTime.Today.AddDays(-lic.NumDiasActivo) > lic.CreateDateTime.Date)
                return false;
            else
            {
                string description;
                // The description text is dropped; only the status decides the result.
                return (lic.DoExtraValidation(out description) == QLicense.LicenseStatus.VALID);
            }
        }

        public override void Close()
        {
            // Clear all lists so no components are alive after the Close!
            _itemNodes.Clear();
            // Clearing these lists leaves the platform no references to the components Init
            // created.
            _sidePanelPlugins.Clear();
            _viewItemPlugins.Clear();
            _backgroundPlugins.Clear();
            _workSpacePlugins.Clear();
            _viewItemToolbarPlugins.Clear();
            _viewLayouts.Clear();
        }

        /// <summary>
        /// Returns the backing list itself, so callers that add to it change this plugin's message
        /// list.
        /// </summary>
        public override List<string> PluginDefinedMessageIds
        {
            get { return _messageIdStrings; }
        }

        /// <summary>
        /// Filled only on a VALID status in Init; otherwise they keep these defaults, and the
        /// creation date holds the moment the instance was built.
        /// </summary>
        public bool _Licenciado = false;
        public int _NumPanelesLicenciados = 0;
        public int _NumDevicesLicenciados = 0;
        public DateTime _FechaCreacion = DateTime.Now;
        public int _DiasActiva = 0;
        public bool _LicenciaActiva = false;

        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
        private List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
        private List<ItemNode> _itemNodes = new List<ItemNode>();
        private List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
        private List<string> _messageIdStrings = new List<string>();
        private List<SecurityAction> _securityActions = new List<SecurityAction>();
        private List<WorkSpacePlugin> _workSpacePlugins = new List<WorkSpacePlugin>();
        private List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();
        private List<ViewLayout> _viewLayouts = new List<ViewLayout>();

        /// <summary>
        /// The setter discards any value, so the list stays the one created here.
        /// </summary>
        public override List<SecurityAction> SecurityActions { get => _securityActions; set { } }

        public override Guid Id
        {
            get { return ZalraLiaPluginId; }
        }

        /// <summary>
        /// Guid.Empty means this plugin shares no node with other plugins.
        /// </summary>
        public override Guid SharedNodeId
        {
            get { return Guid.Empty; }
        }


        public override string Name
        {
            get { return "ZalraLia"; }
        }

        public override string Manufacturer
        {
            get { return "Example Security"; }
        }

        public override string VersionString
        {
            get { return VERSION_STRING; }
        }

        public override Image Icon
        {
            get { return _topTreeNodeImage; }
        }

        public override List<ItemNode> ItemNodes
        {
            get { return _itemNodes; }
        }

        /// <summary>
        /// Makes a new help page on every call and keeps only the latest one in the field.
        /// </summary>
        public override UserControl GenerateUserControl()
        {
            _treeNodeInofUserControl = new HelpPage();
            return _treeNodeInofUserControl;
        }

        public override bool UserControlFillEntirePanel
        {
            get { return false; }
        }

        public override List<ViewItemPlugin> ViewItemPlugins
        {
            get { return _viewItemPlugins; }
        }

        public override List<SidePanelPlugin> SidePanelPlugins
        {
            get { return _sidePanelPlugins; }
        }

        public override List<WorkSpacePlugin> WorkSpacePlugins
        {
            get { return _workSpacePlugins; }
        }

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins
        {
            get { return _viewItemToolbarPlugins; }
        }

        public override List<ViewLayout> ViewLayouts
        {
            get { return _viewLayouts; }
        }

        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }


        /// <summary>
        /// Set near the end of Init, so it is null before Init runs.
        /// </summary>
        internal Background.ZalraLiaBackgroundPlugin ZalraLiaBackgroundPlugin { get; private set; }
        private ZalraLia.Background.ZalraLiaRuleActionManager _ZalraLiaRuleActionManager;
        private UserControl _treeNodeInofUserControl;

        /// <summary>
        /// The rule action manager is made in Init; before that this returns null.
        /// </summary>
        public override VideoOS.Platform.RuleAction.ActionManager ActionManager { get { return _ZalraLiaRuleActionManager; } }

        /// <summary>
        /// Gives other classes the panel image without exposing the field setters.
        /// </summary>
        internal static Image TreeNodeImage { get { return _PanelTreeNodeImage; } }

        internal static Collection<MapAlarmContextMenu> _ZoneCM;
        internal static Collection<MapAlarmContextMenu> _PartitionCM;
        internal static Collection<MapAlarmContextMenu> _OutputCM;

        /// <summary>
        /// Returns display names keyed by the upper-case panel and zone kind GUIDs and by the
        /// bypass command. It first sets the thread's UI culture from BackgroundLanguage so the
        /// resource strings below resolve in that language.
        /// </summary>
        internal static Dictionary<string, string> GetTranslationDictionary(System.Globalization.CultureInfo culture)
        {
            System.Globalization.CultureInfo backgroundCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (TryReadSetting("BackgroundLanguage", out var bgLangKey) && !string.IsNullOrEmpty(bgLangKey))
            {
                backgroundCulture = new System.Globalization.CultureInfo(bgLangKey);
            }
            System.Threading.Thread.CurrentThread.CurrentUICulture = backgroundCulture;

            // Upper-case invariant keys, so callers must look up kind GUIDs in the same form.
            Dictionary<string, string> result = new Dictionary<string, string>
            {
                [ZalraLiaPanelIntrusionKind.ToString().ToUpperInvariant()] = ZalraLia.Properties.strings.DIC_PANELS,
                [ZalraLiaZoneKind.ToString().ToUpperInvariant()] = ZalraLia.Properties.strings.DIC_ZONES,

                [CONSTANTS.CMD_BYPASS] = ZalraLia.Properties.strings.CMD_MENU_BYPASS,

            };
            System.Threading.Thread.CurrentThread.CurrentUICulture = backgroundCulture;

            return result;
        }

        /// <summary>
        /// Builds an XML string with a details root carrying language en-US and one detail element
        /// per event. It asks the alarm client for up to five event lines whose source name equals
        /// the item name, newest first, then fetches each full event by id. Each detail's name is
        /// "timestamp : source name" and its child holds the event message.
        /// </summary>
        public static string NewDetails(Item item)
        {
            Globals.LogIt(false, "GetItemStatusDetails", item.Name, 2);
            using (MemoryStream stream = new MemoryStream())
            {
                AlarmClientManager _manager;
                _manager = new AlarmClientManager();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.OmitXmlDeclaration = false;

                using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
                {
                    // Uses the master site's server, so events come from that site's alarm
                    // service.
                    IAlarmClient client = _manager.GetAlarmClient(VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId);
                    Globals.LogIt(false,"Server ID", VideoOS.Platform.EnvironmentManager.Instance.MasterSite.ServerId.ToString(), 2);
                    xmlWriter.WriteStartElement("details");
                    xmlWriter.WriteAttributeString("language", "en-US");
                    try
                    {
                        // Matching is by source name, so events of other items with the same name
                        // are included too.
                        var events = client.GetEventLines(0, 5, new VideoOS.Platform.Proxy.Alarm.EventFilter()
                        {
                            Conditions = new VideoOS.Platform.Proxy.Alarm.Condition[] { new VideoOS.Platform.Proxy.Alarm.Condition() { Operator = VideoOS.Platform.Proxy.Alarm.Operator.Equal, Target = VideoOS.Platform.Proxy.Alarm.Target.SourceName, Value = item.Name } },
                            Orders = new VideoOS.Platform.Proxy.Alarm.OrderBy[] { new VideoOS.Platform.Proxy.Alarm.OrderBy() { Order = VideoOS.Platform.Proxy.Alarm.Order.Descending, Target = VideoOS.Platform.Proxy.Alarm.Target.EventTimestamp } }
                        });
                        List<VideoOS.Platform.Data.BaseEvent> detailEvents = new List<VideoOS.Platform.Data.BaseEvent>();
                        foreach (VideoOS.Platform.Proxy.Alarm.EventLine lineObject in events)
                        {
                            // Each event line is only a summary, so the full event is fetched to
                            // reach its header and message.
                            var evento = client.GetEvent(lineObject.Id);
                            detailEvents.Add(evento);
                        }
                        foreach (var e in detailEvents)
                            {
                            xmlWriter.WriteStartElement("detail");
                            xmlWriter.WriteAttributeString("detailname", e.EventHeader.Timestamp.ToString() + " : " + e.EventHeader.Source.Name);
                            xmlWriter.WriteElementString("detail_string", e.EventHeader.Message);
                            xmlWriter.WriteEndElement();
                        }
                    }
                    catch (Exception e) { Globals.LogIt(false, "Child Item Manager Base error", e.ToString(), 2); }
                    xmlWriter.WriteEndElement();
                    // Flushing pushes buffered XML into the stream before it is read.
                    xmlWriter.Flush();

                    // The writer leaves the stream at its end, so it is rewound before being read
                    // back.
                    stream.Seek(0, SeekOrigin.Begin);
                    // Reads with the same UTF-8 encoding the writer used, so the text round-trips
                    // unchanged.
                    return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    
                }
            }
        }
    }
}
