/*
 * Builds the ZalraLia workspace of the Smart Client. Init sets up ZalraLiaViewLayout, which has a
 * single rectangle, and puts ZalraLiaViewItemPlugin in its first slot. That plug-in's manager
 * creates a ZalraLiaOperatorView for each view item. Ids come from ZalraLiaDefinition, and every
 * icon is the shared WorkSpaceIcon resource.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VideoOS.Platform.Client;

namespace ZalraLia.Client
{
    /// <summary>
    /// The ZalraLia workspace of the Smart Client: one ZalraLiaViewLayout with the operator view.
    /// </summary>
    public class ZalraLiaWorkSpacePlugin : WorkSpacePlugin
    {
        private readonly ZalraLiaDefinition _definition;

        public ZalraLiaWorkSpacePlugin(ZalraLiaDefinition definition)
        {
            _definition = definition;
        }

        public override Guid Id { get { return ZalraLiaDefinition.ZalraLiaWorkSpacePluginId; } }
        public override string Name { get { return "ZalraLia"; } }
        public override Image Icon { get { return Properties.Resources.WorkSpaceIcon; } }

        public override void Init()
        {
            ViewAndLayoutItem.Layout(new ZalraLiaViewLayout().Rectangles);
            // Index 0 is the one position the single-rectangle layout provides, and the view item
            // starts with no properties.
            ViewAndLayoutItem.InsertViewItemPlugin(0, new ZalraLiaViewItemPlugin(_definition), new Dictionary<string, string>());
        }

        public override void Close()
        {
        }
    }

    public class ZalraLiaViewLayout : ViewLayout
    {
        public override Guid Id { get { return ZalraLiaDefinition.ZalraLiaViewLayoutId; } }
        public override string DisplayName { get { return "ZalraLia"; } }
        public override Image Icon { get { return Properties.Resources.WorkSpaceIcon; } }
        /// <summary>
        /// One rectangle from 0,0 to 999,999, so the layout holds a single view item.
        /// </summary>
        public override Rectangle[] Rectangles { get { return new[] { new Rectangle(0, 0, 999, 999) }; } }
    }

    public class ZalraLiaViewItemPlugin : ViewItemPlugin
    {
        public ZalraLiaViewItemPlugin(ZalraLiaDefinition definition)
        {
        }

        public override Guid Id { get { return ZalraLiaDefinition.ZalraLiaWorkSpaceViewItemPluginId; } }
        public override string Name { get { return "ZalraLia"; } }
        public override Image Icon { get { return Properties.Resources.WorkSpaceIcon; } }

        public override ViewItemManager GenerateViewItemManager()
        {
            return new ZalraLiaViewItemManager();
        }
    }

    public class ZalraLiaViewItemManager : ViewItemManager
    {
        public override ViewItemUserControl GenerateViewItemUserControl()
        {
            // A new operator view is created each time one is requested, each with its own message
            // filters and state.
            return new ZalraLiaOperatorView();
        }
    }
}
