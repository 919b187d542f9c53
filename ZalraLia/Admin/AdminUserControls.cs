/*
 * Windows Forms controls for the admin item tree: a detail control that edits a partition's or
 * output's name and enabled state, a header-and-text overview panel, and the help page for the top
 * node. The detail control is loaded from an Item by FillContent, raises
 * ConfigurationChangedByUser when the check box changes, and writes back through UpdateItem, which
 * stores the enabled state as the text "Yes" or "No".
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    /// <summary>
    /// Detail control of a partition or an output: its name and enabled; enabling it is allowed
    /// only while the licence has devices left, as in the zone control.
    /// </summary>
    public class ZalraLiaDeviceUserControl : UserControl
    {
        /// <summary>
        /// The name box is read-only and disabled, so its text changes only through DisplayName,
        /// which FillContent and the manager's SetItemName use.
        /// </summary>
        private readonly TextBox textBoxName = new TextBox() { ReadOnly = true, Enabled = false, Location = new Point(120, 12), Width = 200 };
        private readonly CheckBox checkBoxEnabled = new CheckBox() { Location = new Point(120, 40), AutoSize = true };
        private readonly string _kindName;

        internal event EventHandler ConfigurationChangedByUser;

        public ZalraLiaDeviceUserControl(string labelName, string kindName)
        {
            _kindName = kindName;
            Controls.Add(new Label() { Text = labelName, Location = new Point(12, 15), AutoSize = true });
            Controls.Add(textBoxName);
            checkBoxEnabled.Text = strings.LBL_ENABLED;
            // CheckedChanged fires on programmatic changes too, so FillContent and ClearContent
            // also raise ConfigurationChangedByUser whenever they change the value.
            checkBoxEnabled.CheckedChanged += (s, e) => ConfigurationChangedByUser?.Invoke(this, EventArgs.Empty);
            Controls.Add(checkBoxEnabled);
            Size = new Size(360, 80);
        }

        internal string DisplayName { get { return textBoxName.Text; } set { textBoxName.Text = value; } }

        internal void FillContent(Item item)
        {
            DisplayName = item.Name;
            checkBoxEnabled.Checked = item.Enabled;
            // An enabled item always keeps the box usable so it can be turned off; a disabled one
            // can be turned on only when CheckDevicesCount returns true for this kind name.
            checkBoxEnabled.Enabled = item.Enabled || ZalraLiaDefinition.CheckDevicesCount(_kindName);
        }

        internal void ClearContent()
        {
            // Only the name and the tick are reset; the box's Enabled stays as the last
            // FillContent left it.
            DisplayName = "";
            checkBoxEnabled.Checked = false;
        }

        internal void UpdateItem(Item item)
        {
            item.Name = DisplayName;
            // ChildItemManagerBase.ValidateAndSaveUserControl sets item.Enabled only when this
            // property equals "Yes", so the two strings must match exactly.
            item.Properties[PROPERTY_NAMES.ENABLED] = checkBoxEnabled.Checked ? "Yes" : "No";
        }
    }

    /// <summary>
    /// Overview of a node of the item tree: a header and a description.
    /// </summary>
    public class ZalraLiaOverviewUserControl : UserControl
    {
        public ZalraLiaOverviewUserControl(string header, string description)
        {
            Controls.Add(new Label() { Text = header, Font = new Font(Font, FontStyle.Bold), Location = new Point(12, 12), AutoSize = true });
            Controls.Add(new Label() { Text = description, Location = new Point(12, 40), Size = new Size(560, 60) });
            Size = new Size(600, 110);
        }
    }

    /// <summary>
    /// Top node page: what the plug-in does, this machine's licence UID to ask for a licence, and
    /// the fields of the loaded licence when there is one.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            // The UID comes from the AppName of a new CyreRia instance rather than from the loaded
            // licence, so it is shown even when no licence is loaded.
            string uid = QLicense.LicenseHandler.GenerateUID(new CyreRia.CyreRia().AppName);
            Controls.Add(new Label() { Text = strings.HelpPageDescription, Location = new Point(12, 12), Size = new Size(560, 60) });
            Controls.Add(new Label() { Text = strings.GBTITLE_LICENSE_UID + ": " + uid, Location = new Point(12, 80), AutoSize = true });
            LinkLabel copiar = new LinkLabel() { Text = strings.LINK_COPY_CLIPBOARD, Location = new Point(12, 104), AutoSize = true };
            // Copies the same UID string shown in the label above.
            copiar.LinkClicked += (s, e) => Clipboard.SetText(uid);
            Controls.Add(copiar);
            Controls.Add(new Label() { Text = strings.LBL_SEND_UID, Location = new Point(12, 128), AutoSize = true });

            CyreRia.CyreRia licencia = ZalraLiaDefinition.MyLicenseManager;
            string datos = "";
            if (licencia != null)
            {
                // Each public property marked with ShowInLicenseInfoAttribute whose
                // ShowInLicenseInfo is true adds one line "DisplayAs: value"; other properties are
                // skipped.
                foreach (PropertyInfo p in typeof(CyreRia.CyreRia).GetProperties())
                {
                    var atributo = (QLicense.ShowInLicenseInfoAttribute)Attribute.GetCustomAttribute(p, typeof(QLicense.ShowInLicenseInfoAttribute));
                    if (atributo != null && atributo.ShowInLicenseInfo) datos += atributo.DisplayAs + ": " + p.GetValue(licencia) + Environment.NewLine;
                }
            }
            // With no licence loaded, datos is empty and the label shows only the title.
            Controls.Add(new Label() { Text = strings.GBTITLE_LICENSE_INFO + Environment.NewLine + datos, Location = new Point(12, 160), Size = new Size(560, 140) });
            Size = new Size(600, 310);
        }
    }
}
