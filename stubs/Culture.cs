// Stand-in for the host platform's regional settings and measurement names. The names come from
// the [Measurements] section of host.ini, one name an id, whatever the culture.
using System.Collections.Generic;
using System.Globalization;
using PowerMeasurement.Configuration;

namespace PowerMeasurement.Internationalization
{
    /// <summary>
    /// Gives the culture that the user interface shows.
    /// </summary>
    public class RegionalizationManager
    {
        public static RegionalizationManager Instance { get; } = new RegionalizationManager();

        public CultureInfo UICulture
        {
            get { return CultureInfo.CurrentUICulture; }
        }
    }
}

namespace PowerMeasurement.Culture.MeasurementTranslation
{
    /// <summary>
    /// Translates measurement ids to names.
    /// </summary>
    public static class MeasurementDisplay
    {
        /// <summary>
        /// Returns the name of the measurement; an unknown id throws <see cref="KeyNotFoundException"/>.
        /// </summary>
        public static string GetDisplayString(int measurementId, CultureInfo culture, bool abbreviated)
        {
            return HostIni.Read()["Measurements"][measurementId.ToString(CultureInfo.InvariantCulture)];
        }
    }
}
