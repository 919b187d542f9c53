/*
 * Edits one zone Item of the VideoOS platform configuration in a WinForms panel: its name, enabled
 * flag, device type and model, alarm and camera-display flags, and associated cameras. FillContent
 * loads typemodels.json into TypeModels and copies the item's properties into the controls.
 * UpdateItem writes the controls back into an Item's Properties, so FillContent must run before
 * it. The type and model combos show translated keys from the "Zone" entry of that file. GetType
 * and GetModel map a selection back to the raw keys, which are what gets stored and what names the
 * icon chosen by SetIconBox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TORDABEX.Core;
using TORDABEX.Core.Entities;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.UI;
using Generic = TORDABEX.Core.Entities.Generic;


namespace ZalraLia.Admin
{
    public partial class ZalraLiaZoneUserControl : UserControl
    {
        internal Item _item;
        /// <summary>
        /// Parsed contents of typemodels.json, loaded by FillContent. Every type and model lookup
        /// below reads it, so it is null until FillContent has run.
        /// </summary>
        private Generic TypeModels;
        /// <summary>
        /// Set to "Zone" in FillContent. It is the top-level key into TypeModels and the kind
        /// passed to CheckDevicesCount and Globals.GetPic.
        /// </summary>
        public string ThisKind { get; private set; }


        /// <summary>
        /// Raised by every edit handler, and also by programmatic property sets during FillContent,
        /// because those fire the same control events.
        /// </summary>
        internal event EventHandler ConfigurationChangedByUser;
        public ZalraLiaZoneUserControl(string labelName)
        {
            InitializeComponent();
            // labelName replaces the designer text; Traduce runs after the texts are set.
            lblZona.Text = labelName;
            checkBoxEnabled.Text = Properties.strings.LBL_ENABLED;
            Globals.Traduce(this);
        }

        /// <summary>
        /// Backed by the name box, which is disabled and read-only, so only code changes it;
        /// UpdateItem copies it to item.Name.
        /// </summary>
        internal string DisplayName
        {
            get { return textBoxName.Text; }
            set { textBoxName.Text = value; }
        }

        /// <summary>
        /// Setting a different value fires checkBoxEnabled.CheckedChanged, which reaches
        /// ConfigurationChangedByUser through OnUserChange.
        /// </summary>
        internal bool IsEnabled
        {
            get { return checkBoxEnabled.Checked; }
            set { checkBoxEnabled.Checked = value; }
        }
        /// <summary>
        /// Wired in InitializeComponent to textBoxName.TextChanged and
        /// checkBoxEnabled.CheckedChanged.
        /// </summary>
        internal void OnUserChange(object sender, EventArgs e)
        {
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());

        }
        /// <summary>
        /// Loads one item into the controls and reloads typemodels.json. The type combo must be
        /// filled before the stored type and model are selected, because those selections match
        /// against the combo items.
        /// </summary>
        internal void FillContent(Item item)
        {
            textBoxName.Text = item.Name;
            _item = item;
            if (item.Properties.ContainsKey(PROPERTY_NAMES.ENABLED))
            {
                // item.Enabled is assigned further down and overwrites this value, so item.Enabled
                // decides the final tick.
                this.IsEnabled = (item.Properties[PROPERTY_NAMES.ENABLED] == "Yes");
            }

            
            List<Tuple<string, string>> deviceTypes = new List<Tuple<string, string>>();
            foreach (var enumDetec in Enum.GetNames(typeof(DetectorTypes)))
            {
                string displayName = Translator.Translate("LBL_DETECTOR_" + enumDetec);
                deviceTypes.Add(new Tuple<string, string>(enumDetec, displayName));
            }

            ThisKind = "Zone";
            Globals.LogIt(false, GetType().Name,
                $"ItemControl of <{item.Name}#{item.FQID.Kind}:{this.ThisKind}>");
            // The file is reread on every fill, so an edit to it shows on the next item loaded.
            TypeModels = Generic.FromFile(Globals.MyPath + "typemodels.json",
                "");
            // Both combos are emptied before refilling, so loading another item does not append
            // duplicate entries.
            comboBoxZoneDeviceType.Items.Clear();
            comboBoxZoneType.Items.Clear();
            Globals.LogIt(false, GetType().Name,
                $"ZoneType items: {comboBoxZoneType.Items.Count}");
            this.IsEnabled = item.Enabled;
            if (!this.IsEnabled)
            {
                // A disabled zone can be enabled only when CheckDevicesCount allows it for this
                // kind; an enabled zone can always be unticked.
                this.checkBoxEnabled.Enabled = ZalraLiaDefinition.CheckDevicesCount(this.ThisKind);
            }
            else
            {
                this.checkBoxEnabled.Enabled = true;
            }

            if (TypeModels.Count > 0)
            {
                // Only the entry keyed by ThisKind is used; without it the whole type and model
                // panel stays hidden.
                if (TypeModels.ContainsKey(this.ThisKind))
                {
                    TypeModelGroup.Visible = true;

                    // Type keys are listed in the order they appear in the "Zone" entry, shown
                    // translated.
                    foreach (var kvTipo in (Generic)TypeModels[this.ThisKind])
                    {
                        this.comboBoxZoneType.Items.Add(
                            Globals.Traduce(kvTipo.Key));
                    }
                }
                else
                {
                    TypeModelGroup.Visible = false;
                }
            }
            else
            {
                TypeModelGroup.Visible = false;
            }

            // Combo items hold translated keys, so the stored raw values are translated before
            // matching. The type must be selected first: its SelectedIndexChanged refills
            // comboBoxZoneDeviceType, so the model can only be matched afterwards.
            comboBoxZoneType.SelectedItem =
                Globals.Traduce(item.GetProperty("DeviceType") ?? "");
            comboBoxZoneDeviceType.SelectedItem =
                Globals.Traduce(item.GetProperty("ModelType") ?? "");

            // RaiseAlarms
            this.raiseAlarms.Visible = true;
            // bool.Parse throws on anything but "True" or "False" (case-insensitive); UpdateItem
            // writes bool.ToString(), which round-trips.
            this.raiseAlarms.Checked = bool.Parse(item.GetProperty("RaiseAlarms") ??
                                                  "false");

            // ShowCameras
            this.chkShowCameras.Visible = true;
            this.chkShowCameras.Checked = bool.Parse(item.GetProperty("ShowCameras") ??
                                                     "false");
            this.itemPickerUserControl.Visible = this.chkShowCameras.Checked;
            this.itemPickerUserControl.ServerTabVisible = false;
            // The picker is limited to cameras, and the user cannot switch kinds.
            this.itemPickerUserControl.KindFilter = new List<Guid>() {Kind.Camera};
            this.itemPickerUserControl.KindUserSelectable = false;
            this.itemPickerUserControl.SingleSelect = false;
            this.itemPickerUserControl.ItemsSelectedChangedEvent +=
                ItemPickerUserControl_ItemsSelectedChangedEvent;
            // Every camera known to the configuration is offered for selection.
            this.itemPickerUserControl.ItemsToSelectFrom =
                VideoOS.Platform.Configuration.Instance.GetItemsByKind(Kind.Camera);
            // A stored id that no longer resolves to a camera is dropped from the picker's
            // selection, and the next UpdateItem saves it without that id.
            string cams = item.GetProperty("AssociatedCameras") ?? "";
            this.itemPickerUserControl.ItemsSelected = GetAssociatedCameras(cams);

        }

        /// <summary>
        /// Any change to the picked cameras counts as a user change, since UpdateItem saves the
        /// whole selection.
        /// </summary>
        private void ItemPickerUserControl_ItemsSelectedChangedEvent(object sender,
            EventArgs e)
        {
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());
        }

        /// <summary>
        /// Parses a comma-separated list of camera ObjectId GUIDs, as written by UpdateItem.
        /// Entries that fail to parse, and cameras not found in the configuration, are skipped. An
        /// exception returns the cameras collected so far.
        /// </summary>
        public static List<Item> GetAssociatedCameras(string zoneAssociatedCamerasGuids)
        {
            List<Item> result = new List<Item>();
            try
            {
                // Null, empty or whitespace input yields an empty list.
                if (string.IsNullOrWhiteSpace(zoneAssociatedCamerasGuids)) return result;
                // Example: "g1,,g2" splits into three entries; the empty middle one fails TryParse
                // and is skipped.
                string[] cameras = zoneAssociatedCamerasGuids
                    .Split(new char[] {','});
                if (cameras.Length == 0) return result;
                for (int i = 0; i < cameras.Length; i++)
                {
                    Guid camGuid;
                    if (!Guid.TryParse(cameras[i], out camGuid)) continue;
                    // An id that GetItem does not resolve as a camera in the current configuration
                    // is skipped rather than added as null.
                    Item item = Configuration.Instance.GetItem(camGuid, Kind.Camera);
                    if (item == null) continue;
                    result.Add(item);
                }
            }
            catch (Exception e)
            {
            }

            return result;
        }

        /// <summary>
        /// Writes the control state into item.Properties. Keys not touched here keep whatever the
        /// item already held.
        /// </summary>
        internal void UpdateItem(Item item)
        {
            item.Name = DisplayName;
            // "Yes"/"No" is the same encoding FillContent reads back.
            item.Properties[PROPERTY_NAMES.ENABLED] = checkBoxEnabled.Checked ? "Yes" : "No";
            // DETECTOR_TYPE gets the same raw type key as DeviceType, even while the type panel is
            // hidden. With no type selected, GetType(null) finds no match, logs, and stores "".
            item.Properties[PROPERTY_NAMES.DETECTOR_TYPE] = GetType((string)comboBoxZoneType.SelectedItem);
            // Visible reads false while TypeModelGroup is hidden. So when typemodels.json has no
            // "Zone" entry, any stored DeviceType and ModelType are removed rather than kept.
            if (comboBoxZoneType.Visible)
            {
                item.Properties["DeviceType"] = GetType((string)comboBoxZoneType.SelectedItem);
                // ModelType is "" when the selected type has no models, because
                // comboBoxZoneDeviceType then has no selection.
                item.Properties["ModelType"] = GetModel((string)comboBoxZoneType.SelectedItem,
                    (string)comboBoxZoneDeviceType.SelectedItem);
            }
            else
            {
                item.Properties.Remove("DeviceType");
                item.Properties.Remove("ModelType");
            }


            // As with the type combo, Visible reads false while the control is not shown on
            // screen. In that case RaiseAlarms keeps its previously stored value.
            if (this.raiseAlarms.Visible)
                item.Properties["RaiseAlarms"] = this.raiseAlarms.Checked.ToString();
            // Stored as ObjectIds joined by commas, e.g. "guidA,guidB"; with no selection this is
            // "".
            string associatedCamerasGuids = string.Join(",",
                this.itemPickerUserControl.ItemsSelected.Select(c => c.FQID.ObjectId.ToString()));
            item.Properties["AssociatedCameras"] = associatedCamerasGuids;
            if (this.chkShowCameras.Visible)
                item.Properties["ShowCameras"] = this.chkShowCameras.Checked.ToString();
        }

        /// <summary>
        /// Named GetType, this overload hides object.GetType() only for calls with a string
        /// argument; the parameterless this.GetType().Name calls in this class still return the
        /// class name. It maps the translated text shown in comboBoxZoneType back to the raw key
        /// under "Zone" in typemodels.json, and returns "" when nothing matches.
        /// </summary>
        private string GetType(string selectedItem)
        {
            string result = "";
            // Pesquisa em typemodels.json para achar o type
            if (TypeModels.Count > 0)
            {
                if (TypeModels.ContainsKey(this.ThisKind))
                {
                    foreach (var kv in (Generic)TypeModels[this.ThisKind])
                    {
                        if (Globals.Traduce(kv.Key) == selectedItem) return kv.Key;
                    }
                }
            }

            Globals.LogIt(false, this.GetType().Name, $"Type for selected item {selectedItem} not found");

            return result;
        }

        /// <summary>
        /// Returns the raw model string for a translated type and model pair, or "" after logging.
        /// Example: if type key "A" lists ["m1","m2"] and the combos show Traduce("A") and
        /// Traduce("m2"), the result is "m2". A type value that is not a List&lt;object&gt; makes
        /// the cast throw InvalidCastException.
        /// </summary>
        private string GetModel(string selectedItem, string selectedModel)
        {
            string result = "";
            // Pesquisa em typemodels.json para achar o model
            if (TypeModels.Count > 0)
            {
                if (TypeModels.ContainsKey(this.ThisKind))
                {
                    foreach (var kvTipo in (Generic)TypeModels[this.ThisKind])
                    {
                        // A model is found by re-translating each raw key, so if two keys
                        // translate to the same text, the first match wins. Each type's value is
                        // read as a list of model-name strings.
                        if (Globals.Traduce(kvTipo.Key) == selectedItem)
                        {
                            foreach (var vModel in (List<object>)kvTipo.Value)
                            {
                                if (Globals.Traduce((string)vModel) == selectedModel)
                                {
                                    return (string)vModel;
                                }
                            }
                        }
                    }
                }
            }

            Globals.LogIt(false, this.GetType().Name, $"Model for selected item {selectedItem}:{selectedModel} not found");

            return result;
        }


        /// <summary>
        /// Rebuilds the model combo from the raw model list under the selected type, then selects
        /// its first entry. FillContent relies on this running when it sets the stored type.
        /// </summary>
        private void comboBoxZoneType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.comboBoxZoneDeviceType.Items.Clear();
            this.comboBoxZoneDeviceType.SelectedItem = null;
            this.comboBoxZoneDeviceType.Text = "";
            // The model list is cleared before this early return so models from the previous type
            // never remain.
            if (TypeModels.Count == 0 || !TypeModels.ContainsKey(this.ThisKind)) return;
            
            string selectedType = GetType((string)this.comboBoxZoneType.SelectedItem);

            // An empty list is passed to Get as the fallback for a type key that is not found.
            List<object> models = (List<object>)((Generic)TypeModels[this.ThisKind]).Get(selectedType, new List<object>());

            foreach (var vModel in models)
            {
                this.comboBoxZoneDeviceType.Items.Add(
                    Globals.Traduce((string)vModel));
            }

            // The model combo is shown only when there is more than one model. A single model is
            // still auto-selected below, so it is saved and used for the icon.
            this.comboBoxZoneDeviceType.Visible = this.comboBoxZoneDeviceType.Items.Count > 1;
            this.labelZoneDeviceType.Visible = this.comboBoxZoneDeviceType.Visible;
            // Selecting an item here fires comboBoxZoneDeviceType_SelectedIndexChanged, which
            // refreshes the icon; when the type has no models, the icon is left as it was.
            if (this.comboBoxZoneDeviceType.Items.Count > 0)
                this.comboBoxZoneDeviceType.SelectedItem =
                    this.comboBoxZoneDeviceType.Items[0];

            // Together with the model selection above, which also raises the event, one type
            // change can raise ConfigurationChangedByUser twice.
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());
        }

        /// <summary>
        /// Also fires when FillContent or the type handler selects a model in code, so the icon
        /// follows every model change.
        /// </summary>
        private void comboBoxZoneDeviceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());
            SetIconBox();
        }

        /// <summary>
        /// Builds the zone icon from the raw type and model keys. Each GetType and GetModel call
        /// here logs when nothing matches.
        /// </summary>
        public void SetIconBox()
        {
            try
            {
                string tabela = "Z";
                string nomeIcone0 = "{0}_READY_{1}_{2}";
                // For raw type "A" and model "B" this gives "Z_READY_A_B"; an unmatched type or
                // model leaves that segment empty, as in "Z_READY__".
                string nomeIcone = string.Format(nomeIcone0, tabela,
                    GetType((string)comboBoxZoneType.SelectedItem),
                    GetModel((string)comboBoxZoneType.SelectedItem,
                        (string)comboBoxZoneDeviceType.SelectedItem));
                Globals.LogIt(false, GetType().Name, "SetIconBox: " + nomeIcone);
                // GetPic is first called with no base icon and an empty name; its result then
                // serves as the base for the named icon.
                Icon iconBase = Globals.GetPic(this.ThisKind, null, "");
                Icon icon = Globals.GetPic(this.ThisKind, iconBase, nomeIcone, true);
                // A null icon throws on Handle, so it also lands in the catch and gets the ZoneMap
                // fallback.
                this.iconBox.Image = Bitmap.FromHicon(icon.Handle);
            }
            catch (Exception e)
            {
                // Any failure while building the icon falls back to the ZoneMap resource.
                this.iconBox.Image = Bitmap.FromHicon(Properties.Resources.ZoneMap.Handle);
            }

        }

        /// <summary>
        /// Resets the name, both combos and the icon, and hides the type panel. The checkboxes, the
        /// camera picker and TypeModels keep their state until the next FillContent.
        /// </summary>
        internal void ClearContent()
        {
            this.textBoxName.Text = "";
            this.DisplayName = "";
            comboBoxZoneDeviceType.Items.Clear();
            this.comboBoxZoneType.Items.Clear();
            Globals.LogIt(false, GetType().Name,
                $"ZoneType items: {comboBoxZoneType.Items.Count}");
            this.comboBoxZoneType.Text = "";
            this.comboBoxZoneType.SelectedItem = null;
            this.comboBoxZoneDeviceType.Text = "";
            this.comboBoxZoneDeviceType.SelectedItem = null;
            this.comboBoxZoneDeviceType.Visible = false;
            this.labelZoneDeviceType.Visible = false;
            this.iconBox.Image = null;
            this.TypeModelGroup.Visible = false;
        }

        private void raiseAlarms_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());
        }

        /// <summary>
        /// Unticking hides the picker but leaves its selection in place.
        /// </summary>
        private void chkShowCameras_CheckedChanged(object sender, EventArgs e)
        {
            // The camera picker is shown only while camera association is ticked.
            this.itemPickerUserControl.Visible=this.chkShowCameras.Checked;
            if (this.ConfigurationChangedByUser != null)
                this.ConfigurationChangedByUser(this, new System.EventArgs());
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null. The child controls
            // are disposed by base.Dispose through the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(ZalraLiaZoneUserControl));
            this.lblZona = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
            this.itemPickerUserControl = new VideoOS.Platform.UI.ItemPickerUserControl();
            this.chkShowCameras = new System.Windows.Forms.CheckBox();
            this.raiseAlarms = new System.Windows.Forms.CheckBox();
            this.TypeModelGroup = new System.Windows.Forms.Panel();
            lblZoneType = new System.Windows.Forms.Label();
            labelZoneDeviceType = new System.Windows.Forms.Label();
            comboBoxZoneDeviceType = new System.Windows.Forms.ComboBox();
            iconBox = new System.Windows.Forms.PictureBox();
            comboBoxZoneType = new System.Windows.Forms.ComboBox();
            TypeModelGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // lblZona
            // 
            this.lblZona.AutoSize = true;
            this.lblZona.Location = new System.Drawing.Point(23, 24);
            this.lblZona.Name = "lblZona";
            this.lblZona.Size = new System.Drawing.Size(35, 13);
            this.lblZona.TabIndex = 0;
            this.lblZona.Text = "Zona:";
            // 
            // textBoxName
            // 
            this.textBoxName.Enabled = false;
            this.textBoxName.Location = new System.Drawing.Point(64, 21);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.ReadOnly = true;
            this.textBoxName.Size = new System.Drawing.Size(157, 20);
            this.textBoxName.TabIndex = 1;
            this.textBoxName.TextChanged += new System.EventHandler(this.OnUserChange);
            // 
            // checkBoxEnabled
            // 
            this.checkBoxEnabled.AutoSize = true;
            this.checkBoxEnabled.Location = new System.Drawing.Point(64, 47);
            this.checkBoxEnabled.Name = "checkBoxEnabled";
            this.checkBoxEnabled.Size = new System.Drawing.Size(65, 17);
            this.checkBoxEnabled.TabIndex = 2;
            this.checkBoxEnabled.Text = "Enabled";
            this.checkBoxEnabled.UseVisualStyleBackColor = true;
            this.checkBoxEnabled.CheckedChanged += new System.EventHandler(this.OnUserChange);
            // 
            // itemPickerUserControl
            // 
            this.itemPickerUserControl.Anchor =
                ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                       | System.Windows.Forms.AnchorStyles.Left) 
                                                      | System.Windows.Forms.AnchorStyles.Right)));
            this.itemPickerUserControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.itemPickerUserControl.BackColor = System.Drawing.Color.WhiteSmoke;
            this.itemPickerUserControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.itemPickerUserControl.CategoryUserSelectable = true;
            this.itemPickerUserControl.Font = new System.Drawing.Font("Arial", 9.25F);
            this.itemPickerUserControl.GroupTabVisible = true;
            this.itemPickerUserControl.ItemsSelected =
                ((System.Collections.Generic.List<VideoOS.Platform.Item>)(resources.GetObject("itemPickerUserControl.ItemsSelected")));
            this.itemPickerUserControl.KindSelected = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.itemPickerUserControl.KindUserSelectable = true;
            this.itemPickerUserControl.Location = new System.Drawing.Point(26, 92);
            this.itemPickerUserControl.Name = "itemPickerUserControl";
            this.itemPickerUserControl.ServerTabVisible = true;
            this.itemPickerUserControl.ShowDisabledItems = false;
            this.itemPickerUserControl.SingleSelect = false;
            this.itemPickerUserControl.Size = new System.Drawing.Size(1101, 333);
            this.itemPickerUserControl.TabIndex = 8;
            // 
            // chkShowCameras
            // 
            this.chkShowCameras.AutoSize = true;
            this.chkShowCameras.Location = new System.Drawing.Point(64, 70);
            this.chkShowCameras.Name = "chkShowCameras";
            this.chkShowCameras.Size = new System.Drawing.Size(115, 17);
            this.chkShowCameras.TabIndex = 10;
            this.chkShowCameras.Text = "Associate cameras";
            this.chkShowCameras.UseVisualStyleBackColor = true;
            this.chkShowCameras.CheckedChanged+=new EventHandler(chkShowCameras_CheckedChanged);
            // 
            // raiseAlarms
            // 
            this.raiseAlarms.AutoSize = true;
            this.raiseAlarms.Location = new System.Drawing.Point(135, 47);
            this.raiseAlarms.Name = "raiseAlarms";
            this.raiseAlarms.Size = new System.Drawing.Size(86, 17);
            this.raiseAlarms.TabIndex = 9;
            this.raiseAlarms.Text = "Raise alarms";
            this.raiseAlarms.UseVisualStyleBackColor = true;
            this.raiseAlarms.CheckedChanged += new System.EventHandler(this.raiseAlarms_CheckedChanged);
            // 
            // TypeModelGroup
            // 
            this.TypeModelGroup.Controls.Add(lblZoneType);
            this.TypeModelGroup.Controls.Add(labelZoneDeviceType);
            this.TypeModelGroup.Controls.Add(comboBoxZoneDeviceType);
            this.TypeModelGroup.Controls.Add(iconBox);
            this.TypeModelGroup.Controls.Add(comboBoxZoneType);
            this.TypeModelGroup.Location = new System.Drawing.Point(240, 21);
            this.TypeModelGroup.Name = "TypeModelGroup";
            this.TypeModelGroup.Size = new System.Drawing.Size(399, 65);
            this.TypeModelGroup.TabIndex = 46;
            // 
            // lblZoneType
            // 
            lblZoneType.Location = new System.Drawing.Point(2, 3);
            lblZoneType.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            lblZoneType.Name = "lblZoneType";
            lblZoneType.Size = new System.Drawing.Size(111, 21);
            lblZoneType.TabIndex = 38;
            lblZoneType.Text = "Device type:";
            lblZoneType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelZoneDeviceType
            // 
            labelZoneDeviceType.Location = new System.Drawing.Point(2, 35);
            labelZoneDeviceType.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            labelZoneDeviceType.Name = "labelZoneDeviceType";
            labelZoneDeviceType.Size = new System.Drawing.Size(111, 17);
            labelZoneDeviceType.TabIndex = 40;
            labelZoneDeviceType.Text = "Model:";
            labelZoneDeviceType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            labelZoneDeviceType.Visible = false;
            // 
            // comboBoxZoneDeviceType
            // 
            comboBoxZoneDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxZoneDeviceType.FormattingEnabled = true;
            comboBoxZoneDeviceType.Location = new System.Drawing.Point(117, 31);
            comboBoxZoneDeviceType.Margin = new System.Windows.Forms.Padding(2);
            comboBoxZoneDeviceType.Name = "comboBoxZoneDeviceType";
            comboBoxZoneDeviceType.Size = new System.Drawing.Size(207, 21);
            comboBoxZoneDeviceType.TabIndex = 41;
            comboBoxZoneDeviceType.Visible = false;
            comboBoxZoneDeviceType.SelectedIndexChanged += new System.EventHandler(comboBoxZoneDeviceType_SelectedIndexChanged);
            // 
            // iconBox
            // 
            iconBox.Cursor = System.Windows.Forms.Cursors.Hand;
            iconBox.Location = new System.Drawing.Point(339, 4);
            iconBox.Name = "iconBox";
            iconBox.Size = new System.Drawing.Size(48, 48);
            iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            iconBox.TabIndex = 42;
            iconBox.TabStop = false;
            // 
            // comboBoxZoneType
            // 
            comboBoxZoneType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxZoneType.FormattingEnabled = true;
            comboBoxZoneType.Location = new System.Drawing.Point(117, 4);
            comboBoxZoneType.Margin = new System.Windows.Forms.Padding(2);
            comboBoxZoneType.Name = "comboBoxZoneType";
            comboBoxZoneType.Size = new System.Drawing.Size(207, 21);
            comboBoxZoneType.TabIndex = 39;
            comboBoxZoneType.SelectedIndexChanged += new System.EventHandler(comboBoxZoneType_SelectedIndexChanged);
            // 
            // ZalraLiaZoneUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TypeModelGroup);
            this.Controls.Add(this.itemPickerUserControl);
            this.Controls.Add(this.chkShowCameras);
            this.Controls.Add(this.raiseAlarms);
            this.Controls.Add(this.checkBoxEnabled);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.lblZona);
            this.Name = "ZalraLiaZoneUserControl";
            this.Size = new System.Drawing.Size(1174, 449);
            TypeModelGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(iconBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components = null;
        private Label lblZona;
        private TextBox textBoxName;
        private CheckBox checkBoxEnabled;
        /// <summary>
        /// The designer shows the server tab and lets the user choose kinds; FillContent overrides
        /// both settings.
        /// </summary>
        private ItemPickerUserControl itemPickerUserControl;
        private CheckBox chkShowCameras;
        private CheckBox raiseAlarms;
        /// <summary>
        /// Holds the type and model combos, their labels and the icon. Hiding it hides the whole
        /// section, which UpdateItem detects through comboBoxZoneType.Visible.
        /// </summary>
        private Panel TypeModelGroup;
        private Label lblZoneType;
        private Label labelZoneDeviceType;
        /// <summary>
        /// Lists the models of the selected type. It is hidden unless there is more than one model.
        /// </summary>
        private ComboBox comboBoxZoneDeviceType;
        private PictureBox iconBox;
        /// <summary>
        /// Shows the translated type keys of the "Zone" entry. Changing its selection refills the
        /// model combo.
        /// </summary>
        private ComboBox comboBoxZoneType;
    }
}
