/*
 * Concrete managers for partitions and outputs. The abstract device manager builds a
 * ZalraLiaDeviceUserControl and forwards the base class's detail-control calls to it, while each
 * subclass supplies the control's label, the kind name used for the licence check, the digit count
 * of item names and which map command keys become panel orders.
 */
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
        protected ZalraLiaDeviceItemManager(Guid kind) : base(kind) { }

        protected abstract string LabelName { get; }
        protected abstract string KindName { get; }

        /// <summary>
        /// The cast holds only after NewDetailControl has run; the base class calls the forwarding
        /// members only while _userControl is set.
        /// </summary>
        private ZalraLiaDeviceUserControl DeviceControl { get { return (ZalraLiaDeviceUserControl)_userControl; } }

        protected override UserControl NewDetailControl()
        {
            ZalraLiaDeviceUserControl control = new ZalraLiaDeviceUserControl(LabelName, KindName);
            // Hooks the control's event to the inherited ConfigurationChangedByUserHandler, as
            // NewDetailControl's contract requires.
            control.ConfigurationChangedByUser += new EventHandler(ConfigurationChangedByUserHandler);
            return control;
        }

        protected override void FillContent(Item item) { DeviceControl.FillContent(item); }
        protected override void ClearContent() { DeviceControl.ClearContent(); }
        protected override void UpdateItem(Item item) { DeviceControl.UpdateItem(item); }
        protected override string DisplayName { get { return DeviceControl.DisplayName; } set { DeviceControl.DisplayName = value; } }
    }

    public class ZalraLiaPartitionItemManager : ZalraLiaDeviceItemManager
    {
        public ZalraLiaPartitionItemManager(Guid kind) : base(kind) { }

        /// <summary>
        /// Partition names are "P" plus two digits, so "P01" gives number 1.
        /// </summary>
        protected override int NumberLength { get { return 2; } }
        protected override string LabelName { get { return strings.LBL_PARTITION; } }
        /// <summary>
        /// Passed to ZalraLiaDefinition.CheckDevicesCount through the detail control.
        /// </summary>
        protected override string KindName { get { return "Partition"; } }

        protected override string OrderOf(string commandKey)
        {
            // Only arm, disarm and arm-stay pass, unchanged, as the order; any other key gives
            // null and nothing is sent.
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

        /// <summary>
        /// Output names are "O" plus three digits, the "O001" form of
        /// NuevaSalidaEventArgs.NombreSalida.
        /// </summary>
        protected override int NumberLength { get { return 3; } }
        protected override string LabelName { get { return strings.LBL_OUTPUT; } }
        protected override string KindName { get { return "Output"; } }

        protected override string OrderOf(string commandKey)
        {
            // Only activate and deactivate keys become orders for outputs.
            return commandKey == CONSTANTS.CMD_ACTIVATE_OUTPUT || commandKey == CONSTANTS.CMD_DEACTIVATE_OUTPUT ? commandKey : null;
        }

        public override UserControl GenerateOverviewUserControl()
        {
            return new ZalraLiaOverviewUserControl(strings.LBL_HELPPAGEOUTPUT_HEADER, strings.LBL_HELPPAGEOUTPUT_DESCRIPTION);
        }
    }
}
