/*
 * Holds command names and key names as string constants; being const, their values are compiled
 * into each caller.
 */
namespace PowerManagerProvider
{
    public class PowerManagerConstants
    {
        public const string PEAKSHIFTCASLCOMMAND = "PowerControl.PeakShift";
        public const string THRESHOLDCASLCOMMAND = "PowerControl.BatterySwitchThreshold";
        public const string PEAKPOWERKEY = "PEAKPOWER";
        public const string PEAKSHIFTKEY = "PEAKSHIFT";
        public const string THRESHOLDKEY = "BATTERYSWITCHTHRESHOLD";
        public const string MANAGEDMODEKEY = "ISMANAGED";
    }
}
