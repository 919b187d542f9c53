// Stands in for the host SDK: the plug-in base classes that the host loads and calls
// (PluginDefinition, BackgroundPlugin, ItemManager and ItemNode, ActionManager, the client plug-ins).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.RuleAction;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual string Manufacturer { get { return ""; } }
        public virtual string VersionString { get { return ""; } }
        public virtual Image Icon { get { return null; } }
        public virtual Guid SharedNodeId { get { return Guid.Empty; } }
        public abstract void Init();
        public abstract void Close();
        public virtual List<ItemNode> ItemNodes { get { return new List<ItemNode>(); } }
        public virtual UserControl GenerateUserControl() { return null; }
        public virtual bool UserControlFillEntirePanel { get { return false; } }
        public virtual List<ViewItemPlugin> ViewItemPlugins { get { return new List<ViewItemPlugin>(); } }
        public virtual List<SidePanelPlugin> SidePanelPlugins { get { return new List<SidePanelPlugin>(); } }
        public virtual List<WorkSpacePlugin> WorkSpacePlugins { get { return new List<WorkSpacePlugin>(); } }
        public virtual List<ViewItemToolbarPlugin> ViewItemToolbarPlugins { get { return new List<ViewItemToolbarPlugin>(); } }
        public virtual List<ViewLayout> ViewLayouts { get { return new List<ViewLayout>(); } }
        public virtual List<BackgroundPlugin> BackgroundPlugins { get { return new List<BackgroundPlugin>(); } }
        public virtual ActionManager ActionManager { get { return null; } }
        public virtual List<string> PluginDefinedMessageIds { get { return new List<string>(); } }
        public virtual List<SecurityAction> SecurityActions { get; set; } = new List<SecurityAction>();
    }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public virtual List<EnvironmentType> TargetEnvironments { get { return new List<EnvironmentType>(); } }
    }
}

namespace VideoOS.Platform.RuleAction
{
    public class ActionElement
    {
        public string DefaultText { get; set; }
        public Collection<Guid> ItemKinds { get; set; }
    }

    public class ActionDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SelectionText { get; set; }
        public string DescriptionText { get; set; }
        public ActionElement ActionItemKind { get; set; }
    }

    public abstract class ActionManager
    {
        public abstract Collection<ActionDefinition> GetActionDefinitions();
        public abstract void ExecuteAction(Guid actionId, Collection<FQID> actionItems, BaseEvent sourceEvent);
    }
}

namespace VideoOS.Platform.Admin
{
    /// <summary>
    /// Keeps and edits the items of one kind for the Management Client.
    /// </summary>
    public abstract class ItemManager
    {
        /// <summary>Raised when a detail control was changed by the user; the host then offers Save.</summary>
        public event EventHandler ConfigurationChangedByUser;

        protected void ConfigurationChangedByUserHandler(object sender, EventArgs e)
        {
            ConfigurationChangedByUser?.Invoke(this, e);
        }

        public virtual void Init() { }
        public virtual void Close() { }
        public virtual UserControl GenerateDetailUserControl() { return null; }
        public virtual void ReleaseUserControl() { }
        public virtual void FillUserControl(Item item) { }
        public virtual void ClearUserControl() { }
        public virtual bool ValidateAndSaveUserControl() { return true; }
        public virtual string GetItemName() { return ""; }
        public virtual void SetItemName(string name) { }
        public virtual List<Item> GetItems() { return new List<Item>(); }
        public virtual List<Item> GetItems(Item parentItem) { return new List<Item>(); }
        public virtual Item GetItem(FQID fqid) { return null; }
        public virtual Item CreateItem(Item parentItem, FQID suggestedFQID) { return null; }
        public virtual void DeleteItem(Item item) { }
        public virtual UserControl GenerateOverviewUserControl() { return null; }
        public virtual string GetItemStatusDetails(Item item, string language) { return ""; }
    }

    /// <summary>
    /// A kind of item in the Management Client's tree, with its manager and child kinds.
    /// </summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural, Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager)
            : this(kind, parentKind, name, image, namePlural, imagePlural, category, includeInExport, itemsAllowed, itemManager, new List<ItemNode>(), null) { }

        /// <summary>
        /// imagePlural, includeInExport and placementHint are dropped by this stub, so none can be
        /// read back, whereas the SDK's ItemNode keeps them.
        /// </summary>
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural, Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> children, Func<Item, bool> placementHint)
        {
            Kind = kind; ParentKind = parentKind; Name = name; Image = image; NamePlural = namePlural;
            Category = category; ItemsAllowed = itemsAllowed; ItemManager = itemManager; Children = children ?? new List<ItemNode>();
        }

        public Guid Kind { get; private set; }
        public Guid ParentKind { get; private set; }
        public string Name { get; private set; }
        public Image Image { get; private set; }
        public string NamePlural { get; private set; }
        public Category Category { get; private set; }
        public ItemsAllowed ItemsAllowed { get; private set; }
        public ItemManager ItemManager { get; private set; }
        public List<ItemNode> Children { get; private set; }
        public List<SecurityAction> SecurityActions { get; set; }
        public Dictionary<Guid, Icon> MapIconDictionary { get; set; }
        public Icon MapIcon { get; set; }
        public Collection<MapAlarmContextMenu> ContextMenu { get; set; }
    }
}

namespace VideoOS.Platform.Client
{
    /// <summary>A control shown in a view item of the Smart Client.</summary>
    public class ViewItemUserControl : UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class ViewItemManager
    {
        public abstract ViewItemUserControl GenerateViewItemUserControl();
    }

    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual Image Icon { get { return null; } }
        public virtual void Init() { }
        public virtual void Close() { }
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>A layout of view items: one rectangle a view item, in a 1000 x 1000 space.</summary>
    public abstract class ViewLayout
    {
        public abstract Guid Id { get; }
        public abstract string DisplayName { get; }
        public virtual Image Icon { get { return null; } }
        public abstract Rectangle[] Rectangles { get; }
    }

    /// <summary>The view of a workspace: its layout and the view item plug-ins placed in it.</summary>
    public class ViewAndLayoutItem
    {
        public Rectangle[] Rectangles { get; private set; } = new Rectangle[0];
        public SortedDictionary<int, ViewItemPlugin> ViewItems { get; } = new SortedDictionary<int, ViewItemPlugin>();

        public void Layout(Rectangle[] rectangles) { Rectangles = rectangles; }
        /// <summary>
        /// The properties argument is ignored, so a view item's settings are not kept with it as
        /// they are in the SDK.
        /// </summary>
        public void InsertViewItemPlugin(int index, ViewItemPlugin plugin, Dictionary<string, string> properties) { ViewItems[index] = plugin; }
    }

    public abstract class WorkSpacePlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual Image Icon { get { return null; } }
        public ViewAndLayoutItem ViewAndLayoutItem { get; protected set; } = new ViewAndLayoutItem();
        public abstract void Init();
        public abstract void Close();
    }

    public abstract class ViewItemToolbarPlugin { }
    public abstract class SidePanelPlugin { }
}
