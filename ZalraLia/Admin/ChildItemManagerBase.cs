/*
 * Base item manager for the items below a panel, with one instance per kind Guid. Init registers a
 * handler for map trigger commands and Close removes it. The detail control follows the admin
 * lifecycle: GenerateDetailUserControl creates it, FillUserControl records the item and fills the
 * control, ValidateAndSaveUserControl writes the control back into the item and saves it, and
 * ReleaseUserControl drops it. Every item lookup reads the plug-in's stored configuration filtered
 * by _kind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TORDABEX.Core;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace ZalraLia.Admin
{
    /// <summary>
    /// Keeps the zones, partitions or outputs below a panel, and turns the map context-menu commands
    /// on them (MessageId.Control.TriggerCommand, Data = command key) into the SC_EnviarComando text
    /// "ORDER|panel IP|number" that the background plug-in carries out.
    /// </summary>
    public abstract class ChildItemManagerBase : ItemManager
    {
        /// <summary>
        /// Used both to drop trigger commands aimed at other kinds and to filter every
        /// configuration query.
        /// </summary>
        protected readonly Guid _kind;
        protected Item _item;
        /// <summary>
        /// Registration handle kept so Close can unregister; it is set to null afterwards so a
        /// second Close does nothing.
        /// </summary>
        private object _triggerReceiver;

        protected ChildItemManagerBase(Guid kind)
        {
            _kind = kind;
        }

        /// <summary>Length of the number after the item name's letter: 3 for Z001, 2 for P01.</summary>
        protected abstract int NumberLength { get; }

        /// <summary>The SC_EnviarComando order for a map command key, or null when the kind has none.</summary>
        protected abstract string OrderOf(string commandKey);

        public override void Init()
        {
            _triggerReceiver = EnvironmentManager.Instance.RegisterReceiver(new MessageReceiver(TriggerCommandHandler), new MessageIdFilter(MessageId.Control.TriggerCommand));
        }

        public override void Close()
        {
            if (_triggerReceiver != null) EnvironmentManager.Instance.UnRegisterReceiver(_triggerReceiver);
            _triggerReceiver = null;
        }

        private object TriggerCommandHandler(Message message, FQID destination, FQID sender)
        {
            // The receiver gets TriggerCommand messages for every kind, so only those whose
            // destination matches this manager's kind are handled.
            if (destination == null || destination.Kind != _kind) return null;
            Item item = GetItem(destination);
            string orden = OrderOf(message.Data as string);
            // Nothing is sent when the item is unknown, the command key has no order for this
            // kind, or the item has no parent panel to take the IP address from.
            if (item == null || orden == null || item.GetParent() == null) return null;
            // The number skips the item name's first letter and parses NumberLength digits,
            // dropping leading zeros: for "P01" with NumberLength 2, Substring(1, 2) is "01" and
            // the text becomes "ORDER|ip|1". The name must therefore be a letter followed by at
            // least NumberLength digits.
            string texto = orden + "|" + item.GetParent().Properties[PROPERTY_NAMES.IP_ADDRESS] + "|" + int.Parse(item.Name.Substring(1, NumberLength));
            Globals.LogIt(false, GetType().Name, "Map command: " + texto, 2);
            // The communication manager for the master site's server is started before Get on
            // every command, then the message is sent with no destination or sender.
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId).TransmitMessage(new Message(ZalraLiaDefinition.SC_EnviarComando) { Data = texto }, null, null, null);
            return null;
        }

        #region Detail control

        /// <summary>
        /// Null outside GenerateDetailUserControl and ReleaseUserControl, and each detail method
        /// checks it before forwarding.
        /// </summary>
        protected UserControl _userControl;

        /// <summary>The kind's detail control, with its ConfigurationChangedByUser hooked.</summary>
        protected abstract UserControl NewDetailControl();
        protected abstract void FillContent(Item item);
        protected abstract void ClearContent();
        protected abstract void UpdateItem(Item item);
        protected abstract string DisplayName { get; set; }

        public override UserControl GenerateDetailUserControl()
        {
            _userControl = NewDetailControl();
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            _userControl = null;
        }

        public override void FillUserControl(Item item)
        {
            // The item is recorded even with no control, but ValidateAndSaveUserControl only saves
            // when both are present.
            _item = item;
            if (_userControl != null) FillContent(item);
        }

        public override void ClearUserControl()
        {
            _item = null;
            if (_userControl != null) ClearContent();
        }

        public override bool ValidateAndSaveUserControl()
        {
            // Returning true lets the admin go on when there is nothing to save.
            if (_item == null || _userControl == null) return true;
            UpdateItem(_item);
            // Enabled is derived from the text property, not from the check box: a missing key or
            // any value other than "Yes" gives false.
            _item.Enabled = _item.Properties.ContainsKey(PROPERTY_NAMES.ENABLED) && _item.Properties[PROPERTY_NAMES.ENABLED] == "Yes";
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, _item);
            return true;
        }

        public override string GetItemName()
        {
            // An empty name is returned while no control exists.
            return _userControl != null ? DisplayName : "";
        }

        public override void SetItemName(string name)
        {
            if (_userControl != null) DisplayName = name;
        }

        #endregion

        public override List<Item> GetItems()
        {
            // A null parent asks for every item of this kind.
            return Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, _kind);
        }

        public override List<Item> GetItems(Item parentItem)
        {
            return Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, parentItem, _kind);
        }

        public override Item GetItem(FQID fqid)
        {
            // Looked up by the object id together with the kind.
            return Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, _kind, fqid.ObjectId);
        }

        /// <summary>
        /// Zones, partitions and outputs are created by the Event Server as the panel reports them.
        /// </summary>
        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // Returning null means these items are never created from the admin tree.
            return null;
        }

        public override void DeleteItem(Item item)
        {
            // A null item is ignored.
            if (item != null) Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, item);
        }

        public override string GetItemStatusDetails(Item item, string language)
        {
            return ZalraLiaDefinition.NewDetails(item);
        }
    }
}
