using System;
using System.Collections.ObjectModel;
using System.Data;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// For reading the definition of alarm categories. 
    /// The definition specifies all of the available alarm sources and attributes.
    /// </summary>
    public static class AlarmDefinitionReader
    {
        #region Constants
        /// <summary>
        /// This is public because AlarmReader stamps every event with it, and events must carry the
        /// same category that the definitions advertise.
        /// </summary>
        public const int PmeAlarmCategoryId = 200;

        private const string PME_ALARM_CATEGORY_NAME = "Sources";
        /// <summary>
        /// Attribute IDs 201-205 are positional; they must follow the value order in
        /// AlarmData.GetAttributes.
        /// </summary>
        private const int PME_MILLISECOND_ATTRIBUTE_ID = 201;
        private const string PME_MILLISECOND_ATTRIBUTE_NAME = "Millisecond";
        private const int PME_CAUSE_ATTRIBUTE_ID = 202;
        private const string PME_CAUSE_ATTRIBUTE_NAME = "Cause";
        private const int PME_CAUSE_VALUE_ATTRIBUTE_ID = 203;
        private const string PME_CAUSE_VALUE_ATTRIBUTE_NAME = "CauseValue";
        private const int PME_EFFECT_ATTRIBUTE_ID = 204;
        private const string PME_EFFECT_ATTRIBUTE_NAME = "Effect";
        private const int PME_EFFECT_VALUE_ATTRIBUTE_ID = 205;
        private const string PME_EFFECT_VALUE_ATTRIBUTE_NAME = "EffectValue";
        #endregion

        /// <summary>
        /// Gets a listing of available alarm sources (categories and data attributes).
        /// </summary>
        /// <returns>Alarm definitions.</returns>
        public static AlarmDefinitionData GetAlarmDefinitions()
        {
            var sources = GetAlarmSources();

            // Categories are always supplied, even when the source query failed and Sources is
            // empty.
            var definitionData = new AlarmDefinitionData
                {
                    IsError = sources.Item1,
                    ResponseText = sources.Item2,
                    Sources = sources.Item3,
                    Categories = GetPmeCategories()
                };

            return definitionData;
        }

        /// <summary>
        /// Gets a listing of available alarm sources when the software license is invalid.
        /// </summary>
        /// <returns>Alarm definitions.</returns>
        public static AlarmDefinitionData GetInvalidLicenseAlarmDefinitionData()
        {
            // The collections are empty rather than null, so clients can enumerate them without
            // checks.
            var definitionData = new AlarmDefinitionData
            {
                IsError = true,
                ResponseText = AlarmAdapterResources.LicenseRequired,
                Sources = new Collection<string>(),
                Categories = new Collection<AlarmCategoryDefinition>()
            };

            return definitionData;
        }

        /// <summary>
        /// Gets a listing of available alarm sources.
        /// </summary>
        /// <returns>A listing of source paths.</returns>
        private static Tuple<bool, string, Collection<string>> GetAlarmSources()
        {
            // For SONET-27025: We do not currently have a way of 
            // retrieving sources directly from the alarm store
            bool isSuccess = false;
            // This stays null on success. It is only set to the formatted failure text.
            string responseText = null;
            var sources = new Collection<string>();

            try
            {
                var sourceData = GetDefinitionData();

                foreach (DataRow row in sourceData.Rows)
                {
                    // The same GetSource formatting is used for alarm events, so the source names
                    // listed here match the Source on events.
                    sources.Add(AlarmData.GetSource(row));
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                // The failure is not rethrown. Identical messages are logged only once by
                // AlarmSystemLog.
                responseText = string.Format(AlarmAdapterResources.CouldNotRetrieveAlarmSources_1, ex.Message);
                AlarmSystemLog.Write(responseText, ex);
            }

            // Item1 carries the error flag, which is the inverse of isSuccess.
            var dataPackage = new Tuple<bool, string, Collection<string>>(!isSuccess, responseText, sources);

            return dataPackage;
        }

        /// <summary>
        /// Gets the definition data available for alarm "sources".
        /// </summary>
        /// <returns>A data table containing all of the sources that are available.</returns>
        private static DataTable GetDefinitionData()
        {
            // This is a different storage identifier from the "ION_Database" used by AlarmReader.
            const string StorageIdentifier = "ION_Network";
            const string CommandText = "SELECT DisplayName AS SourceName FROM dbo.vwSRC_Source";

            var query = new Query
                {
                    StorageIdentifier = StorageIdentifier,
                    CommandText = CommandText,
                    IsTextQuery = true
                };

            var executor = ObjectFactory.Resolve<IConfigurableQueryExecutor>();
            // A storage configuration is set on each freshly resolved executor, for every call.
            executor.SetStorageConfiguration(new PmeStorageConfiguration());

            var definitionData = executor.GetDataTable(query);

            return definitionData;
        }

        /// <summary>
        /// Gets the alarm categories available for configuration by client applications.
        /// </summary>
        /// <returns>A collection of available alarm categories and category attributes.</returns>
        private static Collection<AlarmCategoryDefinition> GetPmeCategories()
        {
            var categories = new Collection<AlarmCategoryDefinition>
                {
                    new AlarmCategoryDefinition
                        {
                            CategoryId = PmeAlarmCategoryId,
                            Name = PME_ALARM_CATEGORY_NAME,
                            Attributes = new Collection<AlarmCategoryAttribute>
                                {
                                    GetMillisecondAttribute(),
                                    GetCauseAttribute(),
                                    GetCauseValueAttribute(),
                                    GetEffectAttribute(),
                                    GetEffectValueAttribute()
                                }
                        }
                };

            return categories;
        }

        /// <summary>
        /// Gets the attribute for a millisecond which represents the time an alarm event occurred.
        /// </summary>
        /// <returns>An alarm category (attribute) definition.</returns>
        private static AlarmCategoryAttribute GetMillisecondAttribute()
        {
            var definition = new AlarmCategoryAttribute
            {
                AttributeId = PME_MILLISECOND_ATTRIBUTE_ID,
                AttributeType = typeof(int).ToString(),
                Name = PME_MILLISECOND_ATTRIBUTE_NAME,
            };

            return definition;
        }

        /// <summary>
        /// Gets the attribute for Cause which represents the event name or cause of an alarm event.
        /// </summary>
        /// <returns>An alarm category (attribute) definition.</returns>
        private static AlarmCategoryAttribute GetCauseAttribute()
        {
            var definition = new AlarmCategoryAttribute
            {
                AttributeId = PME_CAUSE_ATTRIBUTE_ID,
                AttributeType = typeof(string).ToString(),
                Name = PME_CAUSE_ATTRIBUTE_NAME,
            };

            return definition;
        }

        /// <summary>
        /// Gets the attribute for Cause Value which represents the 'value' associated with the Cause. 
        /// Example: Inactive, Inactive from Modem Call Back, Inactive from Call Completed, Active
        /// </summary>
        /// <returns>An alarm category (attribute) definition.</returns>
        private static AlarmCategoryAttribute GetCauseValueAttribute()
        {
            var definition = new AlarmCategoryAttribute
            {
                AttributeId = PME_CAUSE_VALUE_ATTRIBUTE_ID,
                AttributeType = typeof(string).ToString(),
                Name = PME_CAUSE_VALUE_ATTRIBUTE_NAME,
            };

            return definition;
        }

        /// <summary>
        /// Gets the attribute for Effect which represents the event name, or event prefix,
        /// of the Cause's effect on the source.
        /// Example: Comm.Failure.Share, Meter.Failure.DL, Meter.Failure.ALARMII, 
        /// Meter.Failure.SelfDiag, Meter.Failure.Warning, PQ.Exceeded ...
        /// </summary>
        /// <returns>An alarm category (attribute) definition.</returns>
        private static AlarmCategoryAttribute GetEffectAttribute()
        {
            var definition = new AlarmCategoryAttribute
            {
                AttributeId = PME_EFFECT_ATTRIBUTE_ID,
                AttributeType = typeof(string).ToString(),
                Name = PME_EFFECT_ATTRIBUTE_NAME,
            };

            return definition;
        }

        /// <summary>
        /// Gets the attribute for Effect Value which represents the 'value' associated with the Effect. 
        /// Example: Inactive, Inactive from Modem Call Back, Inactive from Call Completed, Active, PQ state, etc.
        /// </summary>
        /// <returns>An alarm category (attribute) definition.</returns>
        private static AlarmCategoryAttribute GetEffectValueAttribute()
        {
            var definition = new AlarmCategoryAttribute
            {
                AttributeId = PME_EFFECT_VALUE_ATTRIBUTE_ID,
                AttributeType = typeof(string).ToString(),
                Name = PME_EFFECT_VALUE_ATTRIBUTE_NAME,
            };

            return definition;
        }
    }
}
