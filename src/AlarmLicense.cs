using Framework.Interfaces.Alarms;
using Licensing;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// Checks the Ion Enterprise license for an alarm license key.
    /// </summary>
    public class AlarmLicense : IAlarmLicense
    {
        #region Constants
        private const string ENM_ALARM_LICENSE = "IE7_Event_Notification";
        #endregion

        #region Fields
        private static readonly object InstanceSync = new object();

        /// <summary>
        /// volatile ensures that a thread reading outside the lock sees the instance fully
        /// constructed.
        /// </summary>
        private static volatile IAlarmLicense _instance;

        /// <summary>
        /// The result is cached after the first check. A licence activated or removed later is not
        /// seen until the process restarts.
        /// </summary>
        private bool? _isLicensed;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the singleton instance of the <see cref="AlarmLicense"/> class.
        /// </summary>
        /// <value>
        /// The singleton instance of the <see cref="AlarmLicense"/> class.
        /// </value>
        public static IAlarmLicense Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (InstanceSync)
                    {
                        if (_instance == null)
                        {
                            _instance = new AlarmLicense();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the alarm framework is licensed.
        /// </summary>
        /// <returns>True if the client application is licensed for alarms, false otherwise.</returns>
        public bool IsLicensed()
        {
            if (_isLicensed.HasValue)
            {
                return _isLicensed.Value;
            }

            // Concurrent first calls may both query the licence manager. Each one stores its own
            // result in _isLicensed.
            bool isLicensed = CheckLicense();

            return isLicensed;
        }

        private bool CheckLicense()
        {
            _isLicensed = LicenseManagerFactory.Instance.IsFeatureActivated(ENM_ALARM_LICENSE);
            return _isLicensed.Value;
        }
        #endregion
    }
}
