/*
 * Returns a Duid, TempKey and SyderoSecurityToken along with unlock, unlock-seq0 and reset server
 * command strings.
 */
namespace DRATETIX.Entities.Response
{
    public class UnlockOfflineLockResponse
    {
        public string Duid { get; set; }
        public string TempKey { get; set; }
        public string SyderoSecurityToken { get; set; }
        public string UnlockServerCommand { get; set; }
        public string UnlockServerCommandSeq0 { get; set; }
        public string ResetServerCommand { get; set; }
    }
}
