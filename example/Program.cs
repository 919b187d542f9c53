// Example host: does the video management system's part for the ZalraLia plug-in on the host
// stand-in, and no more. It never passes the licence check: it shows what the plug-in does unlicensed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TORDABEX.Ralnotix.Common.Definitions;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace ZalraLiaHost
{
    public static class Program
    {
        /// <summary>
        /// ZalraLiaHost.exe Service NAME IP PORT REMOTE_ACCESS_CODE | Administration | SmartClient
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            EnvironmentType entorno;
            if (args.Length < 1 || !Enum.TryParse(args[0], out entorno) || entorno == EnvironmentType.Standalone || (entorno == EnvironmentType.Service && args.Length < 5))
            {
                Console.Error.WriteLine("Usage: ZalraLiaHost.exe Service NAME IP PORT REMOTE_ACCESS_CODE | Administration | SmartClient");
                return 2;
            }
            EnvironmentManager.Instance.EnvironmentType = entorno;
            // The plug-in is loaded from ZalraLia.dll in the executable's own folder, not from the
            // working directory, so the host can be started from anywhere.
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalraLia.dll"));
            // Takes the first type, in GetTypes order, that is PluginDefinition or derives from
            // it, and creates it with its parameterless constructor.
            PluginDefinition definicion = (PluginDefinition)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(PluginDefinition).IsAssignableFrom(t)));
            definicion.Init();
            Watch(plugin);
            // Nodes flattens the whole ItemNode tree, so every node's manager, not only the
            // top-level ones, is initialised here and closed again at the end of Main.
            List<ItemManager> managers = Nodes(definicion.ItemNodes).Select(n => n.ItemManager).ToList();
            managers.ForEach(m => m.Init());

            // Service mode has no window: it writes one panel item to the configuration, runs the
            // background plug-ins and waits on the console.
            if (entorno == EnvironmentType.Service)
            {
                // The item gets the kind of the first top-level ItemNode, the master site's server
                // id, no parent (Guid.Empty), a fresh object id and the NAME argument as its name.
                Item panel = new Item(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, Guid.NewGuid(), args[1], FolderType.No, definicion.ItemNodes[0].Kind);
                panel.Properties[PROPERTY_NAMES.IP_ADDRESS] = args[2];
                panel.Properties[PROPERTY_NAMES.PORT] = args[3];
                panel.Properties[PROPERTY_NAMES.REMOTE_ACCESS_CODE] = args[4];
                panel.Properties[PROPERTY_NAMES.ENABLED] = "Yes";
                Configuration.Instance.SaveItemConfiguration(definicion.Id, panel);
                // Only background plug-ins that list Service among their TargetEnvironments are
                // started.
                List<BackgroundPlugin> fondo = definicion.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(EnvironmentType.Service)).ToList();
                fondo.ForEach(b => b.Init());
                Console.WriteLine("Service running; press Enter to stop.");
                // Blocks until Enter is pressed; the background plug-ins are then closed before
                // the item managers and the definition.
                Console.ReadLine();
                fondo.ForEach(b => b.Close());
            }
            else
            {
                Application.EnableVisualStyles();
                // Run blocks until the window is closed, so the teardown below runs only after the
                // user closes it.
                Application.Run(new HostForm(definicion));
            }
            // Teardown is the reverse of setup: item managers first, then the plug-in definition.
            managers.ForEach(m => m.Close());
            definicion.Close();
            return 0;
        }

        internal static IEnumerable<ItemNode> Nodes(IEnumerable<ItemNode> nodos)
        {
            // A recursive pre-order walk: each node comes before its descendants, and siblings
            // keep their order. For example, [A with child B (child C), D] yields A, B, C, D. The
            // result is lazy and is walked afresh each time it is enumerated.
            return nodos.SelectMany(n => new[] { n }.Concat(Nodes(n.Children)));
        }

        /// <summary>Prints every message, event, alarm, status change and broadcast the plug-in sends.</summary>
        private static void Watch(Assembly plugin)
        {
            // Four platform message ids are printed as well as the plug-in's own ones below.
            foreach (string id in new[] { MessageId.Server.NewEventCommand, MessageId.Server.NewAlarmCommand, MessageId.Server.ConfigurationChangedIndication, MessageId.Control.TriggerCommand })
                EnvironmentManager.Instance.RegisterReceiver(Print, new MessageIdFilter(id));
            EventServerControl.Instance.ItemStatusChangedEvent += (s, item) => Console.WriteLine("[status] {0}: map icon {1}", item.Name, item.MapIconKey);
            MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
            MessageCommunication bus = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
            // IsLiteral selects the const fields of MilestoneMessages. Each value is cast to
            // string, so this expects every such const to be a string id.
            Type mensajes = typeof(TORDABEX.Ralnotix.Common.Definitions.Messages.MilestoneMessages);
            foreach (FieldInfo f in mensajes.GetFields().Where(f => f.IsLiteral))
            {
                EnvironmentManager.Instance.RegisterReceiver(Print, new MessageIdFilter((string)f.GetValue(null)));
                bus.RegisterCommunicationFilter(Print, new CommunicationIdFilter((string)f.GetValue(null)));
            }
        }

        /// <summary>
        /// Shared handler for every registration in Watch. It turns Alarm and AnalyticsEvent
        /// payloads into one readable line, otherwise it shows the related item's object id, and
        /// otherwise it prints Data as it is. It always returns null.
        /// </summary>
        private static object Print(Message m, FQID destino, FQID origen)
        {
            object datos = m.Data;
            if (datos is Alarm) datos = "alarm " + ((Alarm)datos).EventHeader.Message + " on " + ((Alarm)datos).EventHeader.Source.Name + ", cameras: " + ((Alarm)datos).ReferenceList.Count;
            else if (datos is AnalyticsEvent) datos = "event " + ((AnalyticsEvent)datos).EventHeader.Message + " on " + ((AnalyticsEvent)datos).EventHeader.Source.Name + ": " + ((AnalyticsEvent)datos).Description;
            else if (m.RelatedFQID != null) datos = "item " + m.RelatedFQID.ObjectId;
            Console.WriteLine("[{0}] {1}", m.MessageId, datos);
            return null;
        }
    }

    /// <summary>
    /// The window of the Management Client or Smart Client: the plug-in's top-node control, its item
    /// tree with New / Delete / Save through the item managers, and the views of its workspaces.
    /// </summary>
    internal class HostForm : Form
    {
        private readonly PluginDefinition _definicion;
        /// <summary>
        /// HideSelection is false so that the selected node stays highlighted while the New, Delete
        /// and Save buttons have focus.
        /// </summary>
        private readonly TreeView arbol = new TreeView() { Dock = DockStyle.Left, Width = 260, HideSelection = false };
        private readonly Panel detalle = new Panel() { Dock = DockStyle.Fill, AutoScroll = true };
        /// <summary>
        /// The manager whose detail control is currently shown. Mostrar uses it to release that
        /// control, and Guardar uses it to validate and save.
        /// </summary>
        private ItemManager _manager;

        public HostForm(PluginDefinition definicion)
        {
            _definicion = definicion;
            Text = definicion.Name + " - " + EnvironmentManager.Instance.EnvironmentType;
            Size = new Size(1200, 760);
            TabControl pestanas = new TabControl() { Dock = DockStyle.Fill };
            TabPage config = new TabPage(definicion.Name);
            FlowLayoutPanel botones = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true };
            botones.Controls.Add(Boton("New", Nuevo));
            botones.Controls.Add(Boton("Delete", Borrar));
            botones.Controls.Add(Boton("Save", Guardar));
            // WinForms docks controls in the reverse of the order they were added. So the Top
            // button strip is laid out first across the full width, then the Left tree below it,
            // and the Fill panel takes what is left.
            config.Controls.Add(detalle);
            config.Controls.Add(arbol);
            config.Controls.Add(botones);
            pestanas.TabPages.Add(config);
            foreach (WorkSpacePlugin ws in definicion.WorkSpacePlugins)
            {
                ws.Init();
                TabPage pagina = new TabPage(ws.Name);
                foreach (ViewItemPlugin vi in ws.ViewAndLayoutItem.ViewItems.Values)
                {
                    // Each view item's control is created through its view item manager, added to
                    // the workspace's page, and only then initialised.
                    ViewItemUserControl vista = vi.GenerateViewItemManager().GenerateViewItemUserControl();
                    vista.Dock = DockStyle.Fill;
                    pagina.Controls.Add(vista);
                    vista.Init();
                }
                pestanas.TabPages.Add(pagina);
            }
            Controls.Add(pestanas);
            arbol.AfterSelect += (s, e) => Mostrar(e.Node);
            // Fills the tree once at start; New, Delete and Save rebuild it the same way.
            Rellenar();
        }

        private static Button Boton(string texto, Action accion)
        {
            // The button is named "btn" plus its caption, for example "btnSave", so it can be
            // found by name.
            Button b = new Button() { Text = texto, Name = "btn" + texto, AutoSize = true };
            b.Click += (s, e) => accion();
            return b;
        }

        private void Rellenar()
        {
            // The tree is cleared and rebuilt from the managers' current items. The root node has
            // no Tag, and Mostrar reads this as the plug-in's top node.
            arbol.Nodes.Clear();
            TreeNode raiz = arbol.Nodes.Add(_definicion.Name);
            foreach (ItemNode nodo in _definicion.ItemNodes) Agregar(raiz.Nodes, nodo, null);
            arbol.ExpandAll();
        }

        private void Agregar(TreeNodeCollection destino, ItemNode nodo, Item padre)
        {
            // Each ItemNode gets a heading node labelled with its NamePlural. Its Tag holds the
            // node and the parent item, which is null at top level.
            TreeNode tipo = destino.Add(nodo.NamePlural);
            tipo.Tag = Tuple.Create(nodo, padre);
            foreach (Item item in padre == null ? nodo.ItemManager.GetItems() : nodo.ItemManager.GetItems(padre))
            {
                // An item's label is its name, two spaces, then its properties as "key=value"
                // pairs joined by ", ". Its Tag holds its own ItemNode and the item itself.
                TreeNode t = tipo.Nodes.Add(item.Name + "  " + string.Join(", ", item.Properties.Select(p => p.Key + "=" + p.Value)));
                t.Tag = Tuple.Create(nodo, item);
                // Child kinds are listed under each item, with that item as their parent. This is
                // why top-level kinds call GetItems() and child kinds call GetItems(parent).
                foreach (ItemNode hijo in nodo.Children) Agregar(t.Nodes, hijo, item);
            }
        }

        private void Mostrar(TreeNode nodo)
        {
            // The previous manager's control is released before the panel is cleared, so only one
            // detail control is live at a time.
            if (_manager != null) { _manager.ReleaseUserControl(); _manager = null; }
            detalle.Controls.Clear();
            UserControl control;
            // Headings and items carry the same Tuple type. A node counts as an item only when its
            // text differs from the kind's NamePlural.
            if (nodo.Tag is Tuple<ItemNode, Item> && nodo.Text != ((Tuple<ItemNode, Item>)nodo.Tag).Item1.NamePlural)
            {
                var t = (Tuple<ItemNode, Item>)nodo.Tag;
                _manager = t.Item1.ItemManager;
                control = _manager.GenerateDetailUserControl();
                if (control != null) _manager.FillUserControl(t.Item2);
            }
            else if (nodo.Tag is Tuple<ItemNode, Item>) control = ((Tuple<ItemNode, Item>)nodo.Tag).Item1.ItemManager.GenerateOverviewUserControl();
            else control = _definicion.GenerateUserControl();
            // Any of these generators may return null; the panel is then left empty.
            if (control != null) detalle.Controls.Add(control);
        }

        private void Nuevo()
        {
            var t = arbol.SelectedNode?.Tag as Tuple<ItemNode, Item>;
            // With no selection or the root selected, the first top-level kind is used. Otherwise
            // the selected node's kind is used.
            ItemNode nodo = t?.Item1 ?? _definicion.ItemNodes[0];
            // The parent comes from a selected heading's Tag: the item it is listed under, or null
            // at top level. With an item selected, the parent is null.
            Item padre = t != null && arbol.SelectedNode.Text == nodo.NamePlural ? t.Item2 : null;
            // The new FQID uses the parent's object id as its parent id, or Guid.Empty when there
            // is no parent.
            Item nuevo = nodo.ItemManager.CreateItem(padre, new FQID(EnvironmentManager.Instance.MasterSite.ServerId, padre?.FQID.ObjectId ?? Guid.Empty, Guid.NewGuid(), FolderType.No, nodo.Kind));
            // A null result means the manager declined to create the item; the tree is rebuilt
            // either way.
            if (nuevo == null) MessageBox.Show("The item manager refused a new item.");
            Rellenar();
        }

        private void Borrar()
        {
            var t = arbol.SelectedNode?.Tag as Tuple<ItemNode, Item>;
            // Only a selected item is deleted. A heading, the root or no selection just refreshes
            // the tree.
            if (t?.Item2 != null && arbol.SelectedNode.Text != t.Item1.NamePlural) t.Item1.ItemManager.DeleteItem(t.Item2);
            Rellenar();
        }

        private void Guardar()
        {
            try
            {
                // Only the detail control currently shown is validated and saved. If validation
                // throws, its message is shown and the tree is not rebuilt.
                if (_manager != null) _manager.ValidateAndSaveUserControl();
                Rellenar();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
