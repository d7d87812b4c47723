using System;
using Framework.Common.Factory;
using Framework.Interfaces.Alarms;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// Adapts Ion Enterprise alarm events for use by an outside alarm framework.
    /// </summary>
    [FactoryProductionTarget(typeof(IAlarmPlatformClient), UseDefaultConstructor = true)]
    public class EnmAlarmAdapter : IAlarmPlatformClient
    {
        #region Fields
        private IAlarmClientRelay _relay;

        private AlarmCollectionScheduler _scheduler;

        private IAlarmLicense _license;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the last processed event identifier - allows for resuming read state
        /// after detecting an outage.
        /// </summary>
        public int LastProcessedEventId { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EnmAlarmAdapter"/> class.
        /// </summary>
        public EnmAlarmAdapter() : this(null, AlarmLicense.Instance)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnmAlarmAdapter"/> class.
        /// </summary>
        /// <param name="scheduler">The scheduler responsible for reading data according to a regular interval.</param>
        /// <param name="license">The license object for determining if the product is licensed for alarms.</param>
        public EnmAlarmAdapter(AlarmCollectionScheduler scheduler, IAlarmLicense license)
        {
            // A null scheduler is allowed; a default one is created in StartEventCollection.
            _scheduler = scheduler;
            _license = license;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connects the specified alarm client relay.
        /// </summary>
        /// <param name="alarmClientRelay">The alarm client relay.</param>
        public void Connect(IAlarmClientRelay alarmClientRelay)
        {
            ConfigureRelay(alarmClientRelay);
            // The relay is configured first, so the first collection callback always has a relay
            // to send to.
            StartEventCollection();
        }

        /// <summary>
        /// Configures the alarm collection when we are ready to send events, passing in a name provider 
        /// for the 'raw' data collected.
        /// </summary>
        private void StartEventCollection()
        {
            if (_scheduler == null)
            {
                _scheduler = new AlarmCollectionScheduler();
            }

            _scheduler.Start(CollectNewEvents);
        }

        /// <summary>
        /// Collects (sends) any new alarm events.
        /// </summary>
        private void CollectNewEvents()
        {
            // The licence is checked on every cycle. While unlicensed, nothing is read and
            // LastProcessedEventId does not move.
            bool isLicensed = _license.IsLicensed();

            if (!isLicensed)
                return;

            var reader = new AlarmReader(LastProcessedEventId);
            var collectedEvents = reader.Read();

            if (collectedEvents != null)
            {
                _relay.AddAlarms(collectedEvents);
            }

            // This is copied even when Read returned null, because the reader may have recorded a
            // start point or advanced past rows.
            LastProcessedEventId = reader.LastProcessedEventId;
        }

        /// <summary>
        /// Called when the owner of the current collection scheduler wants us to
        /// send a set of alarm definitions for use by other code.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnAlarmDefinitionDataRequested(object sender, AlarmDefinitionEventArgs e)
        {
            AlarmDefinitionData alarmDefinitions = _license.IsLicensed()
                ? AlarmDefinitionReader.GetAlarmDefinitions()
                : AlarmDefinitionReader.GetInvalidLicenseAlarmDefinitionData();

            e.Definitions = alarmDefinitions;
        }

        private void ConfigureRelay(IAlarmClientRelay relay)
        {
            if (relay == null)
            {
                throw new ArgumentNullException("relay");
            }

            // The same relay is ignored, so the handler is never attached twice.
            if (ReferenceEquals(_relay, relay))
                return;

            if (_relay != null)
            {
                // This detaches from the previous relay so it no longer calls into this adapter.
                _relay.AlarmDefinitionDataRequested -= OnAlarmDefinitionDataRequested;
            }

            _relay = relay;
            _relay.IsPrimaryAlarmServer = true;
            // The status is computed once at connection time, using the cached licence result.
            _relay.Status = GetAlarmServiceStatus();
            _relay.AlarmDefinitionDataRequested += OnAlarmDefinitionDataRequested;
        }

        private AlarmServiceStatus GetAlarmServiceStatus()
        {
            bool isLicensed = _license.IsLicensed();

            var status = new AlarmServiceStatus
                {
                    IsAvailable = isLicensed,
                    StatusText = isLicensed ? AlarmAdapterResources.StatusAvailable : AlarmAdapterResources.LicenseRequired
                };
            return status;
        }
        #endregion
    }
}
