// Stands in for the host SDK (VideoOS.Platform.Data and .Proxy.*): events, alarms, and the alarm
// client that reads back the events the host received.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Data;
using VideoOS.Platform.Proxy.Alarm;

namespace VideoOS.Platform.Data
{
    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class EventHeader
    {
        public Guid ID { get; set; }
        public string Class { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
        public EventSource Source { get; set; }
        public string CustomTag { get; set; }
    }

    public class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }

    public class AnalyticsEvent : BaseEvent
    {
        public string Description { get; set; }
    }

    public class Reference
    {
        public FQID FQID { get; set; }
    }

    public class ReferenceList : List<Reference> { }

    public class Alarm : BaseEvent
    {
        public ReferenceList ReferenceList { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.Alarm
{
    public enum Operator { Equal }
    public enum Target { SourceName, EventTimestamp }
    public enum Order { Ascending, Descending }

    public class Condition
    {
        public Operator Operator { get; set; }
        public Target Target { get; set; }
        public object Value { get; set; }
    }

    public class OrderBy
    {
        public Order Order { get; set; }
        public Target Target { get; set; }
    }

    public class EventFilter
    {
        public Condition[] Conditions { get; set; }
        public OrderBy[] Orders { get; set; }
    }

    public class EventLine
    {
        public Guid Id { get; set; }
        public string SourceName { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.AlarmClient
{
    public interface IAlarmClient
    {
        EventLine[] GetEventLines(int start, int count, EventFilter filter);
        BaseEvent GetEvent(Guid id);
    }

    public class AlarmClientManager
    {
        /// <summary>
        /// The serverId is ignored: every client reads the one in-process list of events, where the
        /// SDK's client queries the Event Server of the given server.
        /// </summary>
        public IAlarmClient GetAlarmClient(ServerId serverId) { return new AlarmClient(); }

        /// <summary>
        /// Reads the events that reached the host through NewEventCommand.
        /// </summary>
        private class AlarmClient : IAlarmClient
        {
            public EventLine[] GetEventLines(int start, int count, EventFilter filter)
            {
                IEnumerable<BaseEvent> eventos = EnvironmentManager.Instance.ReceivedEvents();
                foreach (Condition c in filter?.Conditions ?? new Condition[0])
                {
                    Func<BaseEvent, object> campo = e => c.Target == Target.SourceName ? (object)e.EventHeader.Source?.Name : e.EventHeader.Timestamp;
                    eventos = eventos.Where(e => Equals(campo(e), c.Value) == (c.Operator == Operator.Equal)).ToList();
                }
                foreach (OrderBy o in filter?.Orders ?? new OrderBy[0])
                    eventos = o.Order == Order.Descending ? eventos.OrderByDescending(e => e.EventHeader.Timestamp) : eventos.OrderBy(e => e.EventHeader.Timestamp);
                return eventos.Skip(start).Take(count).Select(e => new EventLine { Id = e.EventHeader.ID, SourceName = e.EventHeader.Source?.Name, Timestamp = e.EventHeader.Timestamp, Message = e.EventHeader.Message }).ToArray();
            }

            public BaseEvent GetEvent(Guid id)
            {
                return EnvironmentManager.Instance.ReceivedEvents().FirstOrDefault(e => e.EventHeader.ID == id);
            }
        }
    }
}

namespace VideoOS.Platform.Proxy.Connection
{
    /// <summary>Nothing of this namespace is called; it exists because ZalraLiaDefinition imports it.</summary>
    internal static class ConnectionNamespace { }
}

namespace VideoOS.Platform.Config
{
    /// <summary>Nothing of this namespace is called; it exists because ZalraLiaDefinition imports it.</summary>
    internal static class ConfigNamespace { }
}
