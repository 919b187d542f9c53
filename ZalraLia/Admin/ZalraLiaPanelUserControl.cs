/*
 * Detail form for one panel: four labelled text boxes and an enabled check box, placed at fixed
 * coordinates. Any edit raises ConfigurationChangedByUser, which the item manager passes on.
 * FillContent copies an item into the controls and ClearContent empties them. UpdateItem writes
 * the controls back, storing enabled both as Item.Enabled and as a "Yes"/"No" property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    /// <summary>
    /// Detail control of a panel: name, IP address, port, remote access code and enabled.
    /// </summary>
    public class ZalraLiaPanelUserControl : UserControl
    {
        private readonly TextBox textBoxName = new TextBox();
        private readonly TextBox textBoxIP = new TextBox();
        private readonly TextBox textBoxPort = new TextBox();
        private readonly TextBox textBoxRemoteCode = new TextBox();
        private readonly CheckBox checkBoxEnabled = new CheckBox();

        /// <summary>
        /// Raised on every text or check change, including changes made by FillContent and
        /// ClearContent when they alter a value.
        /// </summary>
        internal event EventHandler ConfigurationChangedByUser;

        public ZalraLiaPanelUserControl()
        {
            AddRow(0, strings.LBL_NAME, textBoxName);
            AddRow(1, strings.LBL_IP_ADDRESS, textBoxIP);
            AddRow(2, strings.LBL_PORT, textBoxPort);
            AddRow(3, strings.LBL_REMOTECODE, textBoxRemoteCode);
            checkBoxEnabled.Text = strings.LBL_ENABLED;
            // Placed as a fifth row: 4 * 28 + 12 gives y 124, below the remote code box at y 96.
            checkBoxEnabled.Location = new Point(160, 4 * 28 + 12);
            checkBoxEnabled.CheckedChanged += OnUserChange;
            Controls.Add(checkBoxEnabled);
            Size = new Size(420, 160);
        }

        /// <summary>
        /// Rows are 28 pixels apart. For example, row 2 puts the box at y 68 and its label at y 71,
        /// 3 pixels lower than the box.
        /// </summary>
        private void AddRow(int fila, string etiqueta, TextBox caja)
        {
            Controls.Add(new Label() { Text = etiqueta, Location = new Point(12, fila * 28 + 15), AutoSize = true });
            caja.Location = new Point(160, fila * 28 + 12);
            caja.Width = 220;
            caja.TextChanged += OnUserChange;
            Controls.Add(caja);
        }

        private void OnUserChange(object sender, EventArgs e)
        {
            ConfigurationChangedByUser?.Invoke(this, EventArgs.Empty);
        }

        internal string DisplayName { get { return textBoxName.Text; } set { textBoxName.Text = value; } }
        /// <summary>
        /// The address, port and code getters trim blanks, so checks and saved values see no
        /// leading or trailing spaces; the name getter returns its text untrimmed.
        /// </summary>
        internal string IPAddress { get { return textBoxIP.Text.Trim(); } set { textBoxIP.Text = value; } }
        internal string Port { get { return textBoxPort.Text.Trim(); } set { textBoxPort.Text = value; } }
        internal string RemoteAccessCode { get { return textBoxRemoteCode.Text.Trim(); } set { textBoxRemoteCode.Text = value; } }
        internal bool IsEnabled { get { return checkBoxEnabled.Checked; } set { checkBoxEnabled.Checked = value; } }

        internal void FillContent(Item item)
        {
            DisplayName = item.Name;
            // A missing property shows as an empty box.
            IPAddress = item.GetProperty(PROPERTY_NAMES.IP_ADDRESS) ?? "";
            Port = item.GetProperty(PROPERTY_NAMES.PORT) ?? "";
            RemoteAccessCode = item.GetProperty(PROPERTY_NAMES.REMOTE_ACCESS_CODE) ?? "";
            IsEnabled = item.Enabled;
        }

        internal void ClearContent()
        {
            DisplayName = IPAddress = Port = RemoteAccessCode = "";
            IsEnabled = false;
        }

        internal void UpdateItem(Item item)
        {
            item.Name = DisplayName;
            item.Properties[PROPERTY_NAMES.IP_ADDRESS] = IPAddress;
            item.Properties[PROPERTY_NAMES.PORT] = Port;
            item.Properties[PROPERTY_NAMES.REMOTE_ACCESS_CODE] = RemoteAccessCode;
            // The ENABLED text and the Item.Enabled flag both come from the same check box, so the
            // two stay in step.
            item.Properties[PROPERTY_NAMES.ENABLED] = IsEnabled ? "Yes" : "No";
            item.Enabled = IsEnabled;
        }
    }
}
