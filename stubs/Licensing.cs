// Stand-in for the host platform's licence manager. It holds no licences, so it refuses every feature.
namespace Licensing
{
    /// <summary>
    /// Gives the licence manager.
    /// </summary>
    public static class LicenseManagerFactory
    {
        public static LicenseManager Instance { get; } = new LicenseManager();
    }

    /// <summary>
    /// Answers whether a licensed feature is activated.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// No feature is activated here, and nothing changes that.
        /// </summary>
        public bool IsFeatureActivated(string feature)
        {
            return false;
        }
    }
}
