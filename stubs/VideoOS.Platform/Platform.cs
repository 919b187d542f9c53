// Stands in for the host SDK (VideoOS.Platform): items, the in-memory configuration store, the
// environment with its message delivery and the Event Server's item status watchers, in one process.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VideoOS.Platform.Data;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum EnvironmentType { Standalone, Service, Administration, SmartClient }
    public enum Category { Unknown, AccessControl }
    public enum ItemsAllowed { None, Many }
    public enum FolderType { No, SystemDefined, UserDefined }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
        public static readonly Guid Server = new Guid("8ba5fea6-1a43-4d9f-a9b1-0f7d3b1a1f4e");
    }

    public class ServerId
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public override string ToString() { return Id.ToString(); }
    }

    public class FQID
    {
        public FQID() { }
        public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
        {
            ServerId = serverId; ParentId = parentId; ObjectId = objectId; FolderType = folderType; Kind = kind;
        }

        public ServerId ServerId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ObjectId { get; set; }
        public string ObjectIdString { get; set; }
        public FolderType FolderType { get; set; }
        public Guid Kind { get; set; }
    }

    public class Item
    {
        public Item(FQID fqid, string name) { FQID = fqid; Name = name; }
        public Item(ServerId serverId, Guid parentId, Guid objectId, string name, FolderType folderType, Guid kind)
            : this(new FQID(serverId, parentId, objectId, folderType, kind), name) { }

        public FQID FQID { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public Guid MapIconKey { get; set; }
        public Image Icon { get; set; }
        public ServerId ServerId { get { return FQID.ServerId; } }

        /// <summary>The stored items whose parent is this item.</summary>
        public virtual List<Item> GetChildren()
        {
            return Configuration.Instance.ChildrenOf(FQID.ObjectId);
        }

        public virtual Item GetParent()
        {
            return Configuration.Instance.ItemById(FQID.ParentId);
        }
    }

    public class MIPException : Exception
    {
        public MIPException(string message) : base(message) { }
    }

    public class SecurityAction
    {
        public SecurityAction(string id, string name) { Id = id; Name = name; }
        public string Id { get; private set; }
        public string Name { get; private set; }
    }

    public class MapAlarmContextMenu
    {
        public MapAlarmContextMenu(string menuText, string command) { MenuText = menuText; Command = command; }
        public string MenuText { get; private set; }
        public string Command { get; private set; }
    }

    /// <summary>
    /// The configuration store, kept in memory. Saving or deleting an item tells every receiver of
    /// MessageId.Server.ConfigurationChangedIndication, with the item's FQID as RelatedFQID.
    /// </summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        private readonly object locker = new object();
        private readonly List<KeyValuePair<Guid, Item>> items = new List<KeyValuePair<Guid, Item>>();

        private List<Item> Where(Func<Guid, Item, bool> condition)
        {
            lock (locker) return items.Where(p => condition(p.Key, p.Value)).Select(p => p.Value).ToList();
        }

        internal List<Item> ChildrenOf(Guid objectId) { return Where((p, i) => i.FQID.ParentId == objectId && objectId != Guid.Empty); }
        internal Item ItemById(Guid objectId) { return Where((p, i) => i.FQID.ObjectId == objectId).FirstOrDefault(); }

        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind)
        {
            return Where((p, i) => p == pluginId && i.FQID.Kind == kind && (parent == null || i.FQID.ParentId == parent.FQID.ObjectId));
        }

        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid objectId)
        {
            return Where((p, i) => p == pluginId && i.FQID.Kind == kind && i.FQID.ObjectId == objectId).FirstOrDefault();
        }

        public Item GetItem(Guid objectId, Guid kind)
        {
            return Where((p, i) => i.FQID.Kind == kind && i.FQID.ObjectId == objectId).FirstOrDefault();
        }

        /// <summary>
        /// As the host does, the items of a kind come as children of one top-level item of the site.
        /// </summary>
        public List<Item> GetItemsByKind(Guid kind)
        {
            return new List<Item> { new SiteFolder(kind) };
        }

        private class SiteFolder : Item
        {
            public SiteFolder(Guid kind)
                : base(EnvironmentManager.Instance.MasterSite.ServerId, Guid.Empty, EnvironmentManager.Instance.MasterSite.FQID.ObjectId, EnvironmentManager.Instance.MasterSite.Name, FolderType.SystemDefined, kind) { }

            public override List<Item> GetChildren()
            {
                return Instance.Where((p, i) => i.FQID.Kind == FQID.Kind);
            }
        }

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            lock (locker)
            {
                items.RemoveAll(p => p.Value.FQID.ObjectId == item.FQID.ObjectId);
                items.Add(new KeyValuePair<Guid, Item>(pluginId, item));
            }
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication) { RelatedFQID = item.FQID });
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            lock (locker) items.RemoveAll(p => p.Key == pluginId && p.Value.FQID.ObjectId == item.FQID.ObjectId);
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication) { RelatedFQID = item.FQID });
        }
    }

    /// <summary>
    /// The environment: its type (the host sets it), the master site, and delivery of every message
    /// a plug-in sends to each receiver registered for its id. Events sent with NewEventCommand are
    /// kept, as the Event Server keeps them, for the alarm client to read.
    /// </summary>
    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        private readonly object locker = new object();
        private readonly List<Tuple<object, MessageReceiver, MessageIdFilter>> receivers = new List<Tuple<object, MessageReceiver, MessageIdFilter>>();
        private readonly List<BaseEvent> events = new List<BaseEvent>();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.Standalone;
        /// <summary>
        /// A fixed in-memory item with a ServerId made per process, where the SDK gives the site
        /// that was logged into.
        /// </summary>
        public Item MasterSite { get; } = new Item(new ServerId(), Guid.Empty, Guid.NewGuid(), "Master site", FolderType.No, Kind.Server);

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            object token = new object();
            lock (locker) receivers.Add(Tuple.Create(token, receiver, filter));
            return token;
        }

        public void UnRegisterReceiver(object token)
        {
            lock (locker) receivers.RemoveAll(r => r.Item1 == token);
        }

        public void SendMessage(Message message) { SendMessage(message, null, null); }
        public void SendMessage(Message message, FQID destination) { SendMessage(message, destination, null); }

        public void SendMessage(Message message, FQID destination, FQID sender)
        {
            // Only here are events kept for the alarm client, so an event can be read back only if
            // it was sent through this method with NewEventCommand; in the SDK the Event Server
            // stores what it receives and the client reads it from there.
            if (message.MessageId == MessageId.Server.NewEventCommand && message.Data is BaseEvent)
                lock (locker) events.Add((BaseEvent)message.Data);
            List<MessageReceiver> destinos;
            lock (locker) destinos = receivers.Where(r => r.Item3.MessageId == message.MessageId).Select(r => r.Item2).ToList();
            foreach (MessageReceiver r in destinos) r(message, destination, sender);
        }

        internal List<BaseEvent> ReceivedEvents()
        {
            lock (locker) return events.ToList();
        }
    }

    /// <summary>
    /// The Event Server's notice that an item's state changed; the host's watchers hear it.
    /// </summary>
    public class EventServerControl
    {
        public static EventServerControl Instance { get; } = new EventServerControl();

        public event EventHandler<Item> ItemStatusChangedEvent;

        public void ItemStatusChanged(Item item)
        {
            ItemStatusChangedEvent?.Invoke(this, item);
        }
    }
}
