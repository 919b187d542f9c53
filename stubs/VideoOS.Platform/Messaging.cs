// Stands in for the host SDK (VideoOS.Platform.Messaging): messages, their ids and filters, and the
// in-process communication bus between the Event Server and the clients.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class Message
    {
        public Message(string messageId) { MessageId = messageId; }

        public string MessageId { get; private set; }
        public object Data { get; set; }
        public FQID RelatedFQID { get; set; }
    }

    public static class MessageId
    {
        public static class Server
        {
            public const string ConfigurationChangedIndication = "Server.ConfigurationChangedIndication";
            public const string NewEventCommand = "Server.NewEventCommand";
            public const string NewAlarmCommand = "Server.NewAlarmCommand";
        }

        public static class Control
        {
            public const string TriggerCommand = "Control.TriggerCommand";
        }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; private set; }
    }

    public class CommunicationIdFilter
    {
        public CommunicationIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; private set; }
    }

    public static class MessageCommunicationManager
    {
        private static readonly Dictionary<Guid, MessageCommunication> buses = new Dictionary<Guid, MessageCommunication>();

        public static void Start(ServerId serverId)
        {
            lock (buses) if (!buses.ContainsKey(serverId.Id)) buses[serverId.Id] = new MessageCommunication();
        }

        public static MessageCommunication Get(ServerId serverId)
        {
            lock (buses)
            {
                if (!buses.ContainsKey(serverId.Id)) throw new MIPException("MessageCommunicationManager not started for " + serverId);
                return buses[serverId.Id];
            }
        }
    }

    /// <summary>
    /// Delivers each transmitted message to every filter registered for its id.
    /// </summary>
    public class MessageCommunication
    {
        private readonly List<Tuple<object, MessageReceiver, CommunicationIdFilter>> filters = new List<Tuple<object, MessageReceiver, CommunicationIdFilter>>();

        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter)
        {
            object token = new object();
            lock (filters) filters.Add(Tuple.Create(token, receiver, filter));
            return token;
        }

        public void UnRegisterCommunicationFilter(object token)
        {
            lock (filters) filters.RemoveAll(f => f.Item1 == token);
        }

        public void TransmitMessage(Message message, FQID destination, FQID source, FQID sender)
        {
            List<MessageReceiver> destinos;
            lock (filters) destinos = filters.Where(f => f.Item3.MessageId == message.MessageId).Select(f => f.Item2).ToList();
            // Receivers run at once on the caller's thread and each one registered for the id gets
            // the message whatever its destination; source is dropped. The SDK routes it through
            // the Event Server to the addressed receivers.
            foreach (MessageReceiver r in destinos) r(message, destination, sender);
        }
    }
}
