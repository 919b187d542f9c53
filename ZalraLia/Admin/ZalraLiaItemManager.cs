/*
 * Keeps the intrusion panel items of the Management Client and links them to one
 * ZalraLiaPanelUserControl at a time. The platform asks for a detail control, fills it with the
 * chosen item, asks it to validate and save, and releases it. _item and _userControl carry the
 * item and the control between these calls. A save copies the control's fields into _item and
 * stores it under the plug-in id. Listing and reading go through the same Configuration store,
 * filtered by _kind. Panels form a flat list, and deleting one also removes the items below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TORDABEX.Core;
using TORDABEX.Ralnotix.Common.Definitions;
using TORDABEX.Ralnotix.Common.Utils;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    /// <summary>
    /// Keeps the intrusion panel items of the Management Client: name, IP address, port, remote
    /// access code and enabled.
    /// </summary>
    public class ZalraLiaItemManager : ItemManager
    {
        /// <summary>
        /// Kind that filters both reads from the configuration store, so GetItems and GetItem see
        /// only panel items.
        /// </summary>
        private readonly Guid _kind;
        /// <summary>
        /// Detail control made by GenerateDetailUserControl and set to null by ReleaseUserControl;
        /// each use below checks it for null first.
        /// </summary>
        private ZalraLiaPanelUserControl _userControl;
        /// <summary>
        /// Item shown in the detail control or just created; ValidateAndSaveUserControl writes into
        /// it, and ClearUserControl sets it to null.
        /// </summary>
        private Item _item;

        /// <summary>
        /// Licensed number of panels; 0 or less means no limit.
        /// </summary>
        public int MaxItems { get; set; }

        public ZalraLiaItemManager(ZalraLiaDefinition definition, Guid kind)
        {
            _kind = kind;
        }

        public override UserControl GenerateDetailUserControl()
        {
            // A new control is made on each call, and its change event goes to the inherited
            // ConfigurationChangedByUserHandler.
            _userControl = new ZalraLiaPanelUserControl();
            _userControl.ConfigurationChangedByUser += new EventHandler(ConfigurationChangedByUserHandler);
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            if (_userControl != null)
            {
                // A new delegate for the same instance method compares equal to the old one, so
                // this removes the subscription added in GenerateDetailUserControl.
                _userControl.ConfigurationChangedByUser -= new EventHandler(ConfigurationChangedByUserHandler);
                _userControl = null;
            }
        }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.DIC_PANELS, strings.LBL_HELPPAGE_DESCRIPTION);
        }

        public override void FillUserControl(Item item)
        {
            // Kept so that a later save knows which item to write into.
            _item = item;
            _userControl?.FillContent(item);
        }

        public override void ClearUserControl()
        {
            _item = null;
            _userControl?.ClearContent();
        }

        /// <summary>
        /// Refuses an address that is not IPv4 or a port that is not a number.
        /// </summary>
        public override bool ValidateAndSaveUserControl()
        {
            // With no item or no control there is nothing to save, and the call reports success
            // without storing anything.
            if (_item == null || _userControl == null) return true;
            int port;
            // The address must pass CheckIPv4 and the port must parse as an int; if either fails,
            // this throws with the localized message instead of returning false.
            if (!NetworkUtilities.CheckIPv4(_userControl.IPAddress) || !int.TryParse(_userControl.Port, out port))
                throw new ArgumentException(strings.ERR_ARGUMENT_EXCEPTION_MESSAGE_PANEL);
            // The control's values, including the Yes/No ENABLED property, are copied into _item
            // before it is stored.
            _userControl.UpdateItem(_item);
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, _item);
            Globals.LogIt(false, GetType().Name, "Panel saved: " + _item.Name + " (" + _item.Properties[PROPERTY_NAMES.IP_ADDRESS] + ")", 2);
            return true;
        }

        public override string GetItemName()
        {
            // Empty when no detail control is open.
            return _userControl?.DisplayName ?? "";
        }

        public override void SetItemName(string name)
        {
            if (_userControl != null) _userControl.DisplayName = name;
        }

        public override List<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(ZalraLiaDefinition.ZalraLiaPluginId, null, _kind);
        }

        public override List<Item> GetItems(Item parentItem)
        {
            // Panels have no parent, so the argument is ignored and the same flat list comes back.
            return GetItems();
        }

        public override Item GetItem(FQID fqid)
        {
            // Looked up by the FQID's ObjectId together with _kind.
            return Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, _kind, fqid.ObjectId);
        }

        /// <summary>
        /// A new panel named TXT_ENTER_NAME, with the settings of its detail control empty and
        /// disabled until an address is saved; null past MaxItems.
        /// </summary>
        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // Example: MaxItems 4 with four panels already stored refuses a fifth and returns
            // null; MaxItems 0 skips the count entirely.
            if (MaxItems > 0 && GetItems().Count >= MaxItems)
            {
                Globals.LogIt(false, GetType().Name, "No more panels licensed: " + MaxItems, 2);
                return null;
            }
            _item = new Item(suggestedFQID, strings.TXT_ENTER_NAME) { Enabled = false };
            // The settings start empty, and ENABLED starts as "No", the same text form UpdateItem
            // writes, which matches Enabled false.
            _item.Properties[PROPERTY_NAMES.IP_ADDRESS] = _item.Properties[PROPERTY_NAMES.PORT] = _item.Properties[PROPERTY_NAMES.REMOTE_ACCESS_CODE] = "";
            _item.Properties[PROPERTY_NAMES.ENABLED] = "No";
            // Stored at once, so the new panel counts toward MaxItems and shows up in GetItems.
            Configuration.Instance.SaveItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, _item);
            return _item;
        }

        /// <summary>
        /// Deletes the panel and the zones, partitions and outputs below it.
        /// </summary>
        public override void DeleteItem(Item item)
        {
            if (item == null) return;
            // Each child is deleted by its own call before the panel itself.
            foreach (Item hijo in item.GetChildren())
                Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, hijo);
            Configuration.Instance.DeleteItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, item);
        }

        public override string GetItemStatusDetails(Item item, string language)
        {
            // The language argument is not used; the details come from
            // ZalraLiaDefinition.NewDetails.
            return ZalraLiaDefinition.NewDetails(item);
        }
    }
}
