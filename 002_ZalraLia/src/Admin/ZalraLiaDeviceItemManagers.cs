using System;
using System.Windows.Forms;
using VideoOS.Platform;
using ZalraLia.Properties;

namespace ZalraLia.Admin
{
    /// <summary>
    /// Partitions and outputs: a plain control with the item's name and enabled.
    /// </summary>
    public abstract class ZalraLiaDeviceItemManager : ChildItemManagerBase
    {
        private ZalraLiaDeviceUserControl _userControl;

        protected ZalraLiaDeviceItemManager(Guid kind) : base(kind) { }

        protected abstract string LabelName { get; }
        protected abstract string KindName { get; }

        public override UserControl GenerateDetailUserControl()
        {
            _userControl = new ZalraLiaDeviceUserControl(LabelName, KindName);
            _userControl.ConfigurationChangedByUser += new EventHandler(ConfigurationChangedByUserHandler);
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            if (_userControl != null) _userControl.ConfigurationChangedByUser -= new EventHandler(ConfigurationChangedByUserHandler);
            _userControl = null;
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

    public class ZalraLiaPartitionItemManager : ZalraLiaDeviceItemManager
    {
        public ZalraLiaPartitionItemManager(Guid kind) : base(kind) { }

        protected override int NumberLength { get { return 2; } }
        protected override string LabelName { get { return strings.LBL_PARTITION; } }
        protected override string KindName { get { return "Partition"; } }

        protected override string OrderOf(string commandKey)
        {
            return commandKey == CONSTANTS.CMD_ARM || commandKey == CONSTANTS.CMD_DISARM || commandKey == CONSTANTS.CMD_ARM_STAY ? commandKey : null;
        }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.LBL_HELPPAGEPARTITION_HEADER, strings.LBL_HELPPAGEPARTITION_DESCRIPTION);
        }
    }

    public class ZalraLiaOutputItemManager : ZalraLiaDeviceItemManager
    {
        public ZalraLiaOutputItemManager(Guid kind) : base(kind) { }

        protected override int NumberLength { get { return 3; } }
        protected override string LabelName { get { return strings.LBL_OUTPUT; } }
        protected override string KindName { get { return "Output"; } }

        protected override string OrderOf(string commandKey)
        {
            return commandKey == CONSTANTS.CMD_ACTIVATE_OUTPUT || commandKey == CONSTANTS.CMD_DEACTIVATE_OUTPUT ? commandKey : null;
        }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.LBL_HELPPAGEOUTPUT_HEADER, strings.LBL_HELPPAGEOUTPUT_DESCRIPTION);
        }
    }
}
