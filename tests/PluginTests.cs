/*
 * Tests the plug-in parts that need no database. They cover factory loading and connect behaviour
 * under a refused licence, and the conversion of a hand-built DataTable row into alarm fields.
 * They also cover host.ini storage settings, the once-per-message system log, and scheduler retry.
 * Parallelization is disabled for the whole assembly because the log and the database are shared.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;
using Xunit;

// The system log and the database are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELSALIO.Alarms.EnmAlarms.Tests
{
    /// <summary>
    /// Jobs that need no database: loading and connecting, row conversion, storage configuration,
    /// the system log and the scheduler.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void FactoryLoadsAdapterThatConnectsRelayAndAnswersLicenseRequired()
        {
            // The factory scans the program folder's DLLs for the class marked as the production
            // target of IAlarmPlatformClient.
            var client = ObjectFactory.Resolve<IAlarmPlatformClient>();
            var relay = new AlarmClientRelay();

            Assert.IsType<EnmAlarmAdapter>(client);
            client.Connect(relay);

            Assert.True(relay.IsPrimaryAlarmServer);
            // Even with the licence refused, connecting sets the relay's properties, and the
            // definitions are an error with empty collections rather than null.
            Assert.False(relay.Status.IsAvailable);
            Assert.Equal("License required.", relay.Status.StatusText);
            var definitions = relay.RequestAlarmDefinitions();
            Assert.True(definitions.IsError);
            Assert.Equal("License required.", definitions.ResponseText);
            Assert.Empty(definitions.Sources);
            Assert.Empty(definitions.Categories);

            var newRelay = new AlarmClientRelay();
            client.Connect(newRelay);
            // Connecting a second relay detaches the first one. The old relay then has no handler,
            // and its request returns null.
            Assert.Null(relay.RequestAlarmDefinitions());
            Assert.NotNull(newRelay.RequestAlarmDefinitions());
            Assert.Throws<ArgumentNullException>(() => client.Connect(null));
        }

        [Fact]
        public void AlarmDataConvertsRows()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            foreach (var column in new[] { "SourceNameSpace", "SourceName" })
            {
                table.Columns.Add(column, typeof(string));
            }

            table.Columns.Add("TimestampUTC", typeof(DateTime));
            foreach (var column in new[] { "Cause", "CauseValue", "Effect", "EffectValue" })
            {
                table.Columns.Add(column, typeof(string));
            }

            table.Columns.Add("Priority", typeof(int));
            var time = new DateTime(2026, 1, 2, 3, 4, 5, 678);
            // Priority is DBNull, which is expected to give the default severity of 100.
            var row = table.Rows.Add(1, "Site", "Main.Feeder", time, "Level {0} on {1}|High|Phase A", "Active", "1001", "Exceeded", DBNull.Value);
            // Null source and cause fields test the fallbacks: a cause with no '|' is kept as is,
            // and the empty effect value still leaves the " - " joiner.
            var other = table.Rows.Add(2, null, null, time, "4242", null, "Bad {0} {1}|x", null, 7);

            Assert.Equal("ION Enterprise.Main.Feeder", row.GetSource());
            Assert.Equal("Level High on Phase A", row.GetCondition());
            Assert.Equal("Voltage A-N - Exceeded", row.GetSubCondition());
            Assert.Equal(100, row.GetSeverity());
            Assert.Equal(new[] { "678", "Level High on Phase A", "Active", "Voltage A-N", "Exceeded" }, row.GetAttributes());
            // The history source joins namespace, name and condition with the given separator.
            // Nulls become empty parts, as in "//4242".
            Assert.Equal("Site/Main.Feeder/Level High on Phase A", row.GetHistorySource("/"));
            // The message shows the UTC timestamp converted to local time, formatted with
            // DateTime's default format.
            Assert.Equal(
                DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime() + " - Source: ION Enterprise.Main.Feeder, Event: Level High on Phase A, Status: Voltage A-N - Exceeded",
                row.GetMessage());

            Assert.Equal("4242", other.GetCondition());
            Assert.Equal("Bad {0} {1}|x - ", other.GetSubCondition());
            Assert.Equal(7, other.GetSeverity());
            Assert.Equal("//4242", other.GetHistorySource("/"));
        }

        [Fact]
        public void StorageConfigurationReadsHostSettings()
        {
            var configuration = new PmeStorageConfiguration();

            // These values come from the storage sections of host.ini beside the test binaries.
            Assert.Contains("Database=dbo", configuration.GetConnectionString("ION_Database"));
            Assert.Equal(30, configuration.GetCommandTimeout("ION_Network"));
            Assert.True(configuration.IsConnectionStringDefined("ION_Network"));
            Assert.False(configuration.IsConnectionStringDefined("Unknown_Storage"));
        }

        [Fact]
        public void SystemLogWritesEachMessageOnce()
        {
            // A Guid makes the line unique, so output from other tests cannot match it.
            var message = "Test failure " + Guid.NewGuid();
            var error = new StringWriter();
            var standardError = Console.Error;
            // The logger writes to Console.Error, so capturing it shows what was logged. The
            // finally block restores it for later tests.
            Console.SetError(error);
            try
            {
                Assert.True(AlarmSystemLog.Write(message, new InvalidOperationException("cause")));
                // A second write of the same message returns false and adds no line.
                Assert.False(AlarmSystemLog.Write(message, new InvalidOperationException("cause")));
            }
            finally
            {
                Console.SetError(standardError);
            }

            // Exactly one captured line holds both the message and the exception text.
            Assert.Single(error.ToString().Split('\n'), line => line.Contains(message) && line.Contains("cause"));
        }

        [Fact]
        public void SchedulerRejectsNullCallbackAndRepeatsCallbackAfterFailure()
        {
            var scheduler = new AlarmCollectionScheduler { CollectionInterval = TimeSpan.FromMilliseconds(10) };
            var calls = 0;

            Assert.Throws<ArgumentNullException>(() => scheduler.Start(null));
            // A callback that throws once, as when the service is briefly unreachable, is retried.
            scheduler.Start(() =>
            {
                if (Interlocked.Increment(ref calls) == 1)
                {
                    throw new InvalidOperationException("unreachable");
                }
            });

            // Reaching three calls shows that the scheduler kept running after the first callback
            // threw.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref calls) >= 3, TimeSpan.FromSeconds(10)));
        }
    }
}
