/*
 * Wraps a single reader description string.
 */
namespace DRATETIX.Portable.Models
{
    public class Reader
    {
        public string ReaderDescription { get; set; }
    }
}
