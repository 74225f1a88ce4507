/*
 * Configuration holder with one integer setting, RescanAfterDays, which defaults to 7.
 */
namespace Dorvatix.CMS.AiAssistant.Configuration
{
    public class AssessmentScannerOptions
    {
        public int RescanAfterDays { get; set; } = 7;
    }
}
