/*
 * Extends User with institution, enterprise and owner details, an app version and two flags stored
 * as ints rather than booleans.
 */
namespace DRATETIX.Entities
{
    public class CardholderDetails:User
    {
        public int InstId { get; set; }
        public int EnterpriseFlag { get; set; }
        public int MobileVerificationFlag { get; set; }
        public string AppLatestVersion { get; set; }
        public int EnterpriseId { get; set; }
        public string EnterpriseName { get;set; }
        public int OwnerInstId { get; set; }

    }
}
