namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// An abstraction for determining if the ENM alarm license is available.
    /// </summary>
    public interface IAlarmLicense
    {
        /// <summary>
        /// Determines whether the alarm framework is licensed.
        /// </summary>
        /// <returns>True if the client application is licensed for alarms, false otherwise.</returns>
        bool IsLicensed();
    }
}
