/*
 * Groups a list of AuxField entries with a list of AccessProfilePermission entries for one
 * community.
 */
using System.Collections.Generic;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Models
{
	public class CommunitySettings
	{
		List<AuxField> AuxFieldList { get; set; }
		List<AccessProfilePermission> AccessProfilePermissionList { get; set; }
	}
}
