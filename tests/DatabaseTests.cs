/*
 * Tests the adapter against a real database, using rows that each test inserts and that every test
 * shares. InsertEvent and Execute send parameterized text commands through the factory-resolved
 * query executor and the host storage configuration. The tests then watch the relay's queue and
 * the adapter's LastProcessedEventId until an expected value appears. The collecting tests use
 * TestLicense, so they can stop collection by withdrawing the licence and then waiting for the
 * next licence check.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;
using Xunit;

namespace MELSALIO.Alarms.EnmAlarms.Tests
{
    /// <summary>
    /// Jobs that read the stand-in database (stubs/database.sh), on rows that each test puts there.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The 250 milliseconds come back as the first event attribute, "250", asserted below.
        /// </summary>
        private static readonly DateTime EventTime = new DateTime(2026, 5, 1, 12, 30, 15, 250);

        [Fact]
        public void RefusedLicenseCollectsNothing()
        {
            InsertEvent(EventTime);
            // The licence manager here refuses every feature, so after 300 ms (about fifteen 20 ms
            // intervals) the test expects no alarm and no advance from 0.
            var adapter = new EnmAlarmAdapter(new AlarmCollectionScheduler { CollectionInterval = TimeSpan.FromMilliseconds(20) }, AlarmLicense.Instance);
            var relay = new AlarmClientRelay();

            adapter.Connect(relay);
            Thread.Sleep(300);

            Assert.Empty(relay.Alarms);
            Assert.Equal(0, adapter.LastProcessedEventId);
        }

        [Fact]
        public void CollectionSendsEventsAfterStartPoint()
        {
            // Inserted before connecting, this row is the newest one when collection starts. The
            // test expects the adapter to take its id as the start point without sending it.
            var startId = InsertEvent(EventTime);
            var license = new TestLicense();
            var adapter = new EnmAlarmAdapter(new AlarmCollectionScheduler { CollectionInterval = TimeSpan.FromMilliseconds(50) }, license);
            var relay = new AlarmClientRelay();
            try
            {
                adapter.Connect(relay);
                Assert.True(SpinWait.SpinUntil(() => adapter.LastProcessedEventId == startId, TimeSpan.FromSeconds(10)));
                Assert.Empty(relay.Alarms);

                // Only these two rows are newer than the start point, so exactly two alarms should
                // arrive, and the last id should become the processed one.
                InsertEvent(EventTime);
                var lastId = InsertEvent(EventTime);
                Assert.True(SpinWait.SpinUntil(() => relay.Alarms.Count == 2, TimeSpan.FromSeconds(10)));
                Assert.True(SpinWait.SpinUntil(() => adapter.LastProcessedEventId == lastId, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Once the licence is checked again, no read of this adapter is still running.
                license.Licensed = false;
                var checks = license.Checks;
                // The wait's result is not asserted, so a timeout here does not fail the test.
                SpinWait.SpinUntil(() => license.Checks > checks, TimeSpan.FromSeconds(10));
            }

            // The relay queues alarms in arrival order, so the first alarm is the first row
            // inserted after the start point.
            var alarm = relay.Alarms.First();
            Assert.Equal("ION Enterprise.Main.Feeder", alarm.Source);
            Assert.Equal("Level High on Phase A", alarm.ConditionName);
            Assert.Equal("Voltage A-N - Exceeded", alarm.SubconditionName);
            Assert.Equal(40, alarm.Severity);
            // Five attributes, matching the five attribute ids 201 to 205 of category 200 in the
            // definitions test.
            Assert.Equal(new[] { "250", "Level High on Phase A", "Active", "Voltage A-N", "Exceeded" }, alarm.EventAttributes);
            Assert.Equal(200, alarm.EventCategory);
            Assert.Equal(1, alarm.EventType);
            // The stored value comes back unchanged, with only its Kind marked as Utc.
            Assert.Equal(DateTime.SpecifyKind(EventTime, DateTimeKind.Utc), alarm.Time);
        }

        [Fact]
        public void ReadFailureSendsOneErrorEventPerMessage()
        {
            var startId = InsertEvent(EventTime);
            // A row with a null TimestampUTC makes reading past startId fail.
            var badId = InsertEvent(DBNull.Value);
            try
            {
                var error = Assert.Single(new AlarmReader(startId).Read());
                Assert.StartsWith("Could not retrieve new alarms. ", error.Message);
                // A repeat of the same failure yields null instead of a second error event.
                Assert.Null(new AlarmReader(startId).Read());
            }
            finally
            {
                // Removed even on failure, so that later reads in other tests do not hit this bad
                // row.
                Execute("DELETE FROM dbo.ENM_AlarmEvent WHERE ID = @p0", badId);
            }
        }

        [Fact]
        public void DefinitionsListSourcesAndCategory()
        {
            // A new Guid makes the name unique, so the assert can find this row and the cleanup
            // removes only it.
            var name = "Test.Source." + Guid.NewGuid().ToString("N");
            Execute("INSERT INTO dbo.SRC_Source (DisplayName) VALUES (@p0)", name);
            var license = new TestLicense();
            var relay = new AlarmClientRelay();
            AlarmDefinitionData definitions;
            try
            {
                // No scheduler is passed, so only the connect and definition path runs.
                new EnmAlarmAdapter(null, license).Connect(relay);
                definitions = relay.RequestAlarmDefinitions();
            }
            finally
            {
                // The definitions were captured inside the try, so the asserts below still run
                // after the licence is withdrawn and the row is deleted.
                license.Licensed = false;
                Execute("DELETE FROM dbo.SRC_Source WHERE DisplayName = @p0", name);
            }

            Assert.Equal("Alarm service is available.", relay.Status.StatusText);
            Assert.False(definitions.IsError);
            Assert.Null(definitions.ResponseText);
            Assert.Contains("ION Enterprise." + name, definitions.Sources);
            Assert.All(definitions.Sources, source => Assert.StartsWith("ION Enterprise.", source));
            var category = Assert.Single(definitions.Categories);
            Assert.Equal(200, category.CategoryId);
            Assert.Equal(new[] { 201, 202, 203, 204, 205 }, category.Attributes.Select(attribute => attribute.AttributeId));
        }

        /// <summary>
        /// Takes object so that a test can pass DBNull.Value as the timestamp.
        /// </summary>
        private static int InsertEvent(object timestampUtc)
        {
            var table = Execute(
                "INSERT INTO dbo.ENM_AlarmEvent (SourceNameSpace, SourceName, TimestampUTC, Cause, CauseValue, Effect, EffectValue, Priority) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7); SELECT LAST_INSERT_ID()",
                "Site", "Main.Feeder", timestampUtc, "Level {0} on {1}|High|Phase A", "Active", "1001", "Exceeded", 40);

            // LAST_INSERT_ID runs on the same connection as the insert, so it returns this row's
            // id. Convert copes with whatever numeric type the driver returns.
            return Convert.ToInt32(table.Rows[0][0]);
        }

        private static DataTable Execute(string commandText, params object[] values)
        {
            var query = new Query { StorageIdentifier = "ION_Database", CommandText = commandText, IsTextQuery = true };
            for (var i = 0; i < values.Length; i++)
            {
                // Values are bound by position: the first is @p0, the second @p1, and so on.
                query.Parameters.Add(QueryParameter.Create("@p" + i, values[i]));
            }

            var executor = ObjectFactory.Resolve<IConfigurableQueryExecutor>();
            executor.SetStorageConfiguration(new PmeStorageConfiguration());
            return executor.GetDataTable(query);
        }

        /// <summary>
        /// A licence that the test grants, and withdraws at its end so that the adapter's
        /// collection stops.
        /// </summary>
        private sealed class TestLicense : IAlarmLicense
        {
            private int _checks;

            /// <summary>
            /// Volatile, so the adapter's collecting thread sees the withdrawal.
            /// </summary>
            public volatile bool Licensed = true;

            public int Checks
            {
                get { return Volatile.Read(ref _checks); }
            }

            public bool IsLicensed()
            {
                // Counted atomically, because the collecting thread calls this method while the
                // test reads Checks.
                Interlocked.Increment(ref _checks);
                return Licensed;
            }
        }
    }
}
