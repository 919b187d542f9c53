using System;
using System.Windows.Forms;
using VideoOS.Platform;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    public class ZalraLiaZoneItemManager : ChildItemManagerBase
    {
        private ZalraLiaZoneUserControl _userControl;

        public ZalraLiaZoneItemManager(Guid kind) : base(kind) { }

        protected override int NumberLength { get { return 3; } }

        protected override string OrderOf(string commandKey)
        {
            return commandKey == CONSTANTS.CMD_BYPASS ? CONSTANTS.CMD_BYPASS : null;
        }

        public override UserControl GenerateDetailUserControl()
        {
            _userControl = new ZalraLiaZoneUserControl(strings.LBL_ZONE);
            _userControl.ConfigurationChangedByUser += new EventHandler(ConfigurationChangedByUserHandler);
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            if (_userControl != null) _userControl.ConfigurationChangedByUser -= new EventHandler(ConfigurationChangedByUserHandler);
            _userControl = null;
        }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.LBL_HELPPAGEZONE_HEADER, strings.LBL_HELPPAGEZONE_DESCRIPTION);
        }

        public override void FillUserControl(Item item)
        {
            base.FillUserControl(item);
            _userControl?.FillContent(item);
        }

        public override void ClearUserControl()
        {
            base.ClearUserControl();
            _userControl?.ClearContent();
        }

        public override bool ValidateAndSaveUserControl()
        {
            if (_item == null || _userControl == null) return true;
            _userControl.UpdateItem(_item);
            Save();
            return true;
        }

        public override string GetItemName()
        {
            return _userControl?.DisplayName ?? "";
        }

        public override void SetItemName(string name)
        {
            if (_userControl != null) _userControl.DisplayName = name;
        }
    }
}
