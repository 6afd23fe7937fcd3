/*
 * String holder for one offline lock: a temporary key, a security token, unlock and reset server
 * commands, a Duid and UnlockServerCommandSeq0.
 */
namespace DRATETIX.Portable.Models
{
    public class OfflineLockDetail
    {
        public string TempKey { get; set; }

        public string SyderoSecurityToken { get; set; }

        public string UnlockServerCommand { get; set; }

        public string ResetServerCommand { get; set; }

        public string Duid { get; set; }

        public string UnlockServerCommandSeq0 { get; set; }
    }
}
