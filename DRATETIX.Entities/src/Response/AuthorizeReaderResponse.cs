/*
 * Bundles communities, module permissions, a property manager and a resident record, a ServiceUuId
 * string, reader details, device attributes and enterprise subscriptions; none of the lists is
 * initialized.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class AuthorizeReaderResponse
    {
        public List<Community> CommunityList { get; set; }
        public List<ModulePermission> ModulePermissionList { get; set; }
        public PropertyManager PropertyManager { get; set; }
        public ResidentUser ResidentDetails { get; set; }
        public string ServiceUuId { get; set; }
        public List<ReaderDetails> ReaderDetails { get; set; }
        public List<DeviceAttribute> DeviceAttributeList { get; set; }
        public List<EnterpriseSubscription> EnterpriseSubscriptionList { get; set; }
    }
}
