using System;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using PowerMeasurement.Configuration;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// My PME-specific implementation of IM configuration settings.
    /// </summary>
    [FactoryTarget(typeof(IStorageConfiguration), "Platform")]
    public class PmeStorageConfiguration : IStorageConfiguration
    {
        public string GetConnectionString(string storageIdentifier)
        {
            // A new Configurator is created for each call, so settings are looked up on every
            // query.
            var configurator = new Configurator(); // So I use the methods that look to the INI files
            string connectionString = configurator.GetConnectionString(storageIdentifier);

            return connectionString;
        }

        public int GetCommandTimeout(string storageIdentifier)
        {
            var configurator = new Configurator(); // So I use the methods that look to the INI files
            int timeout = configurator.GetTimeoutSeconds(storageIdentifier);

            return timeout;
        }

        public bool IsConnectionStringDefined(string storageIdentifier)
        {
            try
            {
                var connectionString = GetConnectionString(storageIdentifier);

                // A null, empty or whitespace string counts as undefined.
                return !string.IsNullOrWhiteSpace(connectionString);
            }
            catch (Exception)
            {
                // Any exception while reading the setting is treated as not defined.
                return false;
            }
        }
    }
}
