using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// Converts an ENMAlarm data row to a representation of the alarm.
    /// </summary>
    /// <remarks>
    /// You can think of this class as somewhat an ORM for specific columns of the ENM alarm event data.
    /// The methods do not contain any logic determining which rows to include, etc.  They just
    /// extract common information from a given row.
    /// </remarks>
    public static class AlarmData
    {
        #region Constants
        /// <summary>
        /// Prepended by GetSource. For example, SourceName "Main.Feeder" becomes "ION
        /// Enterprise.Main.Feeder".
        /// </summary>
        private const string SOURCE_NAME_PREFIX = "ION Enterprise.";

        private const string ID = "ID";

        private const string SOURCE_NAME_SPACE = "SourceNameSpace";

        private const string SOURCE_NAME = "SourceName";

        private const string TIME_STAMP_UTC = "TimestampUTC";

        private const string CAUSE = "Cause";

        private const string CAUSE_VALUE = "CauseValue";

        private const string EFFECT = "Effect";

        private const string EFFECT_VALUE = "EffectValue";

        private const string PRIORITY = "Priority";
        #endregion

        /// <summary>
        /// Gets an appropriate value to use as the 'Source' of a history record.
        /// </summary>
        /// <param name="row">The data row.</param>
        /// <param name="delimiter">The string to use to separate each component of the name.</param>
        /// <returns>A source for history.</returns>
        public static string GetHistorySource(this DataRow row, string delimiter)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // Index 0 is the delimiter. With "/", namespace "Site", source "Meter1" and cause
            // "Sag", the result is "Site/Meter1/Sag". Missing columns leave empty segments, such
            // as "//Sag".
            const string SourceFormat = "{1}{0}{2}{0}{3}"; // asymmetric - Source then Cause
            return string.Format(
                SourceFormat,
                delimiter,
                GetValue<string>(row, SOURCE_NAME_SPACE, string.Empty),
                GetValue<string>(row, SOURCE_NAME, string.Empty),
                GetDynamicTextValue(row, CAUSE, string.Empty));
        }

        /// <summary>
        /// Gets the identifier of the event record.
        /// </summary>
        /// <param name="row">The data row.</param>
        /// <returns>A unique identifier for this event.</returns>
        public static int GetId(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // No default is applied here, unlike GetValue. A null ID or a value outside the Int32
            // range throws.
            return Convert.ToInt32(row[ID]);
        }

        /// <summary>
        /// Gets the UTC time that the alarm event or injector became a part of the current alarm set.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The UTC start date/time of the alarm event or injector.</returns>
        public static DateTime GetTime(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // This is a direct cast, so a null timestamp throws InvalidCastException instead of
            // falling back to a default.
            var time = (DateTime)row[TIME_STAMP_UTC];

            // SpecifyKind changes only the Kind flag, not the ticks. The stored value is taken as
            // already being UTC.
            time = DateTime.SpecifyKind(time, DateTimeKind.Utc);

            return time;
        }

        /// <summary>
        /// Gets the local time that the alarm event or injector became a part of the current alarm set.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>The local start date/time of the alarm event or injector.</returns>
        public static DateTime GetActiveTime(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            DateTime timeUtc = GetTime(row);

            // The conversion uses the time zone of the machine running the service.
            DateTime timeLocal = timeUtc.ToLocalTime();

            return timeLocal;
        }

        /// <summary>
        /// Gets the condition or Cause of this event row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>A value displaying the Cause of the event.</returns>
        public static string GetCondition(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var condition = GetDynamicTextValue(row, CAUSE, string.Empty);

            return condition;
        }

        /// <summary>
        /// Gets the Sub Condition or Effect of this event row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>A value displaying the effect of the event.</returns>
        public static string GetSubCondition(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The " - " separator is always present, so a row with neither column yields " - ".
            var subCondition = string.Format("{0} - {1}", GetDynamicTextValue(row, EFFECT, string.Empty), GetValue<string>(row, EFFECT_VALUE, string.Empty));

            return subCondition;
        }

        /// <summary>
        /// Gets the message for this event row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>A display message for this event.</returns>
        public static string GetMessage(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            const string MessageFormat = "{0} - Source: {1}, Event: {2}, Status: {3}";
            var message = string.Format(
                MessageFormat,
                GetActiveTime(row),
                GetSource(row),
                GetCondition(row),
                GetSubCondition(row));

            return message;
        }

        /// <summary>
        /// Gets the source for this event row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>A display name for the event source.</returns>
        public static string GetSource(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The indexer throws if the SourceName column is absent. A null value formats as
            // empty, which leaves just the prefix.
            object sourceName = row[SOURCE_NAME];
            var source = string.Format(
                "{0}{1}",
                SOURCE_NAME_PREFIX,
                sourceName);

            return source;
        }

        /// <summary>
        /// Gets the value corresponding the to the alarm severity (0-100).
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>A representation of the alarm severity number.</returns>
        public static int GetSeverity(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // A missing or null Priority is reported as 100, the top of the 0-100 range.
            const int DefaultValue = 100;
            int priority = GetValue<int>(row, PRIORITY, DefaultValue);

            return priority;
        }

        /// <summary>
        /// Gets the listing of attributes for this alarm event row.
        /// </summary>
        /// <param name="row">The alarm event row to use for determining attributes.</param>
        /// <returns>A listing of the attributes (values) populated for an alarm event.</returns>
        public static Collection<string> GetAttributes(this DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The order must match attribute IDs 201-205 in
            // AlarmDefinitionReader.GetPmeCategories. Only the millisecond part of the timestamp
            // (0-999) is sent.
            var attributes = new Collection<string>
            {
                GetTime(row).Millisecond.ToString(CultureInfo.InvariantCulture),
                GetDynamicTextValue(row, CAUSE, string.Empty),
                GetValue<string>(row, CAUSE_VALUE, string.Empty),
                GetDynamicTextValue(row, EFFECT, string.Empty),
                GetValue<string>(row, EFFECT_VALUE, string.Empty)
            };

            return attributes;
        }

        /// <summary>
        /// Determines based on the data table whether a column exists.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>True if it contains a column with the given name.</returns>
        public static bool HasColumn(this DataRow row, string columnName)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            return row.Table.Columns.Contains(columnName);
        }

        /// <summary>
        /// Gets the value from a data table row.  Handles the column not being in the data table.
        /// </summary>
        /// <typeparam name="T">The data type of the value.</typeparam>
        /// <param name="row">The data table row.</param>
        /// <param name="columnName">Name of the column in the data table.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value in the data table or the default value if column does not exist or value is <code>null</code></returns>
        [SuppressMessage("Microsoft.Minor-Code-Smell", "S1541:Methods and properties should not be too complex", Justification = "Three levels of nesting is okay for this implementation.")]
        public static T GetValue<T>(this DataRow row, string columnName, T defaultValue)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var value = defaultValue;

            if (row.HasColumn(columnName))
            {
                if (!row.IsNull(columnName))
                {
                    object nativeValue = row[columnName];

                    // ChangeType throws if the stored value cannot convert, for example text in
                    // Priority when T is int. Nothing here catches it.
                    value = (T)Convert.ChangeType(nativeValue, typeof(T));
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the value from a data table row.  Handles the column not being in the data table.
        /// </summary>
        /// <param name="row">The data table row.</param>
        /// <param name="columnName">Name of the column in the data table.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The value in the data table, the value of the resource or the default value if not found</returns>
        [SuppressMessage("Microsoft.Minor-Code-Smell", "S1541:Methods and properties should not be too complex", Justification = "Three levels of nesting is okay for this implementation.")]
        public static string GetDynamicTextValue(this DataRow row, string columnName, string defaultValue)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var value = defaultValue;

            if (row.HasColumn(columnName))
            {
                if (!row.IsNull(columnName))
                {
                    object nativeValue = row[columnName];

                    value = Convert.ToString(nativeValue);
                }
            }

            // Formatting also runs on the default value, so defaultValue must not be null;
            // Contains would throw on it.
            value = FormatDynamicField(value);

            return value;
        }

        private static string FormatDynamicField(string field)
        {
            var result = field;

            // IE7/8 sends format entries - we apply them for legacy display
            if (field.Contains("{0}"))
            {
                // apply the format if we suspect one is included
                result = ApplyStringFormat(result);
            }

            // IE7/8 sends measurement ids - we translate to a name using the UI culture for legacy display
            int measurementId;
            // A field that is entirely an integer after formatting, such as "1234", is replaced by
            // a measurement name. A Cause that is genuinely numeric is therefore shown as a name
            // whenever the lookup succeeds.
            if (int.TryParse(result, NumberStyles.Integer, CultureInfo.InvariantCulture, out measurementId))
            {
                result = LookupMeasurementName(measurementId);
            }

            return result;
        }

        private static string ApplyStringFormat(string field)
        {
            var result = field;

            try
            {
                var formatArgs = field.Split('|');

                // The expected shape is "format|arg1|arg2". For example, "Level {0} on
                // {1}|High|Phase A" gives "Level High on Phase A". Without a pipe, or when the
                // first segment lacks {0}, the field is returned unchanged.
                if (formatArgs.Length > 1 && formatArgs[0].Contains("{0}"))
                {
                    var format = formatArgs[0];
                    var args = formatArgs.Skip(1).ToArray();

                    // A placeholder beyond the supplied arguments throws FormatException. It is
                    // caught below, and the raw field is kept.
                    result = string.Format(format, args);
                }
            }
            catch (FormatException)
            {
                // ignore format exceptions
            }

            return result;
        }

        private static string LookupMeasurementName(int measurementId)
        {
            // If translation throws, the id's digits are returned as the text.
            var result = measurementId.ToString(CultureInfo.InvariantCulture);

            try
            {
                var culture = PowerMeasurement.Internationalization.RegionalizationManager.Instance.UICulture;

                result = PowerMeasurement.Culture.MeasurementTranslation.MeasurementDisplay.GetDisplayString(
                    measurementId,
                    culture,
                    false);
            }
            catch
            {
                // carefully ignore errors as this is a special case we are trying for legacy code...
            }

            return result;
        }
    }
}
