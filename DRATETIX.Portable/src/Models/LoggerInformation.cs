/*
 * Carries a single file path string for the logger.
 */
namespace DRATETIX.Portable.Models
{
    public class LoggerInformation
    {
        public string FilePath { get; set; }
    }
}
