using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// Reads new alarms from the alarm database, converting them to framework alarm events.
    /// </summary>
    public class AlarmReader
    {
        #region Constants
        private const int SIMPLE_EVENT_TYPE = 1;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmReader"/> class.
        /// </summary>
        /// <param name="lastProcessedEventId">The last processed event identifier.</param>
        public AlarmReader(int lastProcessedEventId)
        {
            // Negative or zero ids become 0. That makes the first read only record a start point
            // instead of sending events.
            LastProcessedEventId = lastProcessedEventId > 0 ? lastProcessedEventId : 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the last event identifier processed.
        /// </summary>
        public int LastProcessedEventId { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Reads all new alarms since the last read attempt.
        /// </summary>
        /// <returns>A collection of new events or null if there are no new events.</returns>
        public IEnumerable<AlarmEvent> Read()
        {
            try
            {
                using (var records = GetNewAlarmData())
                {
                    List<AlarmEvent> events = ConvertRecords(records.Rows);
                    // An empty batch is returned as null; callers test for null, not for an empty
                    // collection.
                    return events.Any() ? events : null;
                }
            }
            catch (Exception e)
            {
                AlarmEvent errorEvent = GetErrorAlarmEvent(e);

                // An error event is sent only the first time its message is seen. Later identical
                // failures return null, and that cycle sends nothing.
                return AlarmSystemLog.Write(errorEvent.Message, e)
                    ? new[] { errorEvent } // for error notification
                    : null;
            }
        }

        private static AlarmEvent GetErrorAlarmEvent(Exception ex)
        {
            var errorEvent = new AlarmEvent
                {
                    Message = string.Format(AlarmAdapterResources.CouldNotRetrieveNewAlarms_1, ex.Message)
                };

            return errorEvent;
        }

        private DataTable GetNewAlarmData()
        {
            const string StorageIdentifier = "ION_Database";
            const string CommandText = "dbo.spENM_GetAlarmEvents";

            var query = new Query
                {
                    StorageIdentifier = StorageIdentifier,
                    CommandText = CommandText
                };

            // The stored procedure receives the last id this reader has seen.
            query.Parameters.Add(QueryParameter.Create("@LastEventId", LastProcessedEventId));

            var executor = ObjectFactory.Resolve<IConfigurableQueryExecutor>();

            // use my directly specified storage configuration based on the PME
            // INI files and the IM utility for calculating a SQL connection string.
            executor.SetStorageConfiguration(new PmeStorageConfiguration());

            var alarmData = executor.GetDataTable(query);

            return alarmData;
        }

        /// <summary>
        /// Converts records from the alarms table to alarm events for ION Connection.
        /// </summary>
        /// <param name="alarmRows">Data rows.</param>
        /// <returns>List of alarm events after the last processed update</returns>
        private List<AlarmEvent> ConvertRecords(System.Collections.IEnumerable alarmRows)
        {
            var alarmEvents = new List<AlarmEvent>();

            foreach (DataRow row in alarmRows)
            {
                // When starting from 0, the first row only records its id and the whole batch is
                // dropped. The next cycle then reads from that id.
                if (IsInitializationRow(row))
                    break;

                AlarmEvent alarmEvent = ConvertRecord(row);
                alarmEvents.Add(alarmEvent);

                // The id advances row by row. If a later row throws during conversion, Read
                // returns the error path, and the ids of earlier rows stay recorded although their
                // events are not sent.
                UpdateLastRecordId(row);
            }

            return alarmEvents;
        }

        /// <summary>
        /// A new record always starts with a zero ID...
        /// </summary>
        /// <param name="row">Data table row representing an alarm record.</param>
        /// <returns>True if the first record after a new record set.</returns>
        private bool IsInitializationRow(DataRow row)
        {
            if (LastProcessedEventId == 0)
            {
                UpdateLastRecordId(row);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the last event ID to later of the last saved or next event ID.
        /// </summary>
        /// <param name="row">Data table row representing an alarm record.</param>
        private void UpdateLastRecordId(DataRow row)
        {
            var recordId = AlarmData.GetId(row);

            // Math.Max stops the id from moving backwards if rows arrive out of id order.
            LastProcessedEventId = Math.Max(LastProcessedEventId, recordId);
        }

        /// <summary>
        /// Converts a row from the data table into a framework friendly alarm event.
        /// </summary>
        /// <param name="row">A data table row.</param>
        /// <returns>A new alarm event.</returns>
        private static AlarmEvent ConvertRecord(DataRow row)
        {
            // ActiveTime and Time are both the UTC timestamp, while Message embeds the local time.
            var alarmEvent = new AlarmEvent
                {
                    ActiveTime = AlarmData.GetTime(row), 
                    ConditionName = AlarmData.GetCondition(row), 
                    SubconditionName = AlarmData.GetSubCondition(row),
                    Message = AlarmData.GetMessage(row),
                    Source = AlarmData.GetSource(row), 
                    Time = AlarmData.GetTime(row), 
                    Severity = AlarmData.GetSeverity(row),
                    EventAttributes = AlarmData.GetAttributes(row),
                    EventCategory = AlarmDefinitionReader.PmeAlarmCategoryId,
                    EventType = SIMPLE_EVENT_TYPE
                };

            return alarmEvent;
        }
        #endregion
    }
}
