// Stand-in for the host platform's alarm interfaces and its relay to alarm clients.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// One alarm event as the host hands it to its clients.
    /// </summary>
    public class AlarmEvent
    {
        public DateTime ActiveTime { get; set; }

        public DateTime Time { get; set; }

        public string ConditionName { get; set; }

        public string SubconditionName { get; set; }

        public string Message { get; set; }

        public string Source { get; set; }

        public int Severity { get; set; }

        public Collection<string> EventAttributes { get; set; }

        public int EventCategory { get; set; }

        public int EventType { get; set; }
    }

    /// <summary>
    /// An attribute that the events of a category carry.
    /// </summary>
    public class AlarmCategoryAttribute
    {
        public int AttributeId { get; set; }

        public string AttributeType { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A category of alarm events with its attributes.
    /// </summary>
    public class AlarmCategoryDefinition
    {
        public int CategoryId { get; set; }

        public string Name { get; set; }

        public Collection<AlarmCategoryAttribute> Attributes { get; set; }
    }

    /// <summary>
    /// The sources and categories that a plug-in offers, or why it can't.
    /// </summary>
    public class AlarmDefinitionData
    {
        public bool IsError { get; set; }

        public string ResponseText { get; set; }

        public Collection<string> Sources { get; set; }

        public Collection<AlarmCategoryDefinition> Categories { get; set; }
    }

    /// <summary>
    /// Carries a request for alarm definitions; the handler puts them in <see cref="Definitions"/>.
    /// </summary>
    public class AlarmDefinitionEventArgs : EventArgs
    {
        public AlarmDefinitionData Definitions { get; set; }
    }

    /// <summary>
    /// Whether the alarm service is available, and why.
    /// </summary>
    public class AlarmServiceStatus
    {
        public bool IsAvailable { get; set; }

        public string StatusText { get; set; }
    }

    /// <summary>
    /// The host's side of a plug-in's connection.
    /// </summary>
    public interface IAlarmClientRelay
    {
        bool IsPrimaryAlarmServer { get; set; }

        AlarmServiceStatus Status { get; set; }

        event EventHandler<AlarmDefinitionEventArgs> AlarmDefinitionDataRequested;

        void AddAlarms(IEnumerable<AlarmEvent> alarms);
    }

    /// <summary>
    /// An alarm plug-in that the host connects to its relay.
    /// </summary>
    public interface IAlarmPlatformClient
    {
        void Connect(IAlarmClientRelay alarmClientRelay);
    }

    /// <summary>
    /// Stand-in for the host's relay: keeps the alarms it is given and prints each message.
    /// </summary>
    public class AlarmClientRelay : IAlarmClientRelay
    {
        public bool IsPrimaryAlarmServer { get; set; }

        public AlarmServiceStatus Status { get; set; }

        public ConcurrentQueue<AlarmEvent> Alarms { get; } = new ConcurrentQueue<AlarmEvent>();

        public event EventHandler<AlarmDefinitionEventArgs> AlarmDefinitionDataRequested;

        public void AddAlarms(IEnumerable<AlarmEvent> alarms)
        {
            foreach (var alarm in alarms)
            {
                Alarms.Enqueue(alarm);
                Console.WriteLine(alarm.Message);
            }
        }

        /// <summary>
        /// Asks the connected plug-in for its alarm definitions, as the host does when a client asks.
        /// </summary>
        /// <returns>The definitions the plug-in gave, or null when no plug-in is connected.</returns>
        public AlarmDefinitionData RequestAlarmDefinitions()
        {
            var args = new AlarmDefinitionEventArgs();
            AlarmDefinitionDataRequested?.Invoke(this, args);
            return args.Definitions;
        }
    }
}
