/*
 * Returns a community's auxiliary fields and its access-profile-to-permission pairs.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class CommunitySettingsResponse
    {
        public List<AuxField> AuxFieldList { get; set; }
        public List<AccessProfilePermission> AccessProfilePermissionList { get; set; }
    }
}
