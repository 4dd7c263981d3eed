/*
 * Holds feature switches: one enables rule-based tracking disabling, and the others turn off
 * individual features.
 */
namespace TorneLin
{
    public class CMFeatures
    {
        public bool EnableRuleBasedEmailTrackingDisabling { get; set; }
        public bool DisableMailMerge { get; set; }
        public bool DisableSalesForcePreferences { get; set; }
        public bool DisableSFCalendarSynch { get; set; }
    }
}
