/*
 * Zone items reuse ChildItemManagerBase and supply only its hooks. The detail control is a
 * ZalraLiaZoneUserControl titled with LBL_ZONE. Filling, clearing, updating and naming are passed
 * straight to it. NumberLength is 3, and the overview is the zone help page.
 */
using System;
using System.Windows.Forms;
using VideoOS.Platform;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    public class ZalraLiaZoneItemManager : ChildItemManagerBase
    {
        public ZalraLiaZoneItemManager(Guid kind) : base(kind) { }

        protected override int NumberLength { get { return 3; } }

        protected override string OrderOf(string commandKey)
        {
            // Only the bypass key maps to an order, returned as that same constant; any other key
            // gives null.
            return commandKey == CONSTANTS.CMD_BYPASS ? CONSTANTS.CMD_BYPASS : null;
        }

        /// <summary>
        /// Casts the base class's _userControl, which must hold the control made by
        /// NewDetailControl for the pass-through members to work.
        /// </summary>
        private ZalraLiaZoneUserControl ZoneControl { get { return (ZalraLiaZoneUserControl)_userControl; } }

        protected override UserControl NewDetailControl()
        {
            ZalraLiaZoneUserControl control = new ZalraLiaZoneUserControl(strings.LBL_ZONE);
            control.ConfigurationChangedByUser += new EventHandler(ConfigurationChangedByUserHandler);
            return control;
        }

        protected override void FillContent(Item item) { ZoneControl.FillContent(item); }
        protected override void ClearContent() { ZoneControl.ClearContent(); }
        protected override void UpdateItem(Item item) { ZoneControl.UpdateItem(item); }
        protected override string DisplayName { get { return ZoneControl.DisplayName; } set { ZoneControl.DisplayName = value; } }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.LBL_HELPPAGEZONE_HEADER, strings.LBL_HELPPAGEZONE_DESCRIPTION);
        }
    }
}
