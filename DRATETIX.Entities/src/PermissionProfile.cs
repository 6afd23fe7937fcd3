/*
 * PermissionProfile names a profile by PPID and PPName and lists ModulePermission entries, each
 * pairing a module's id and name with one Permission value.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class PermissionProfile
    {
        public int PPID { get; set; }
        public string PPName { get; set; }
        public List<ModulePermission> ModulePermissionList { get; set; }
    }

    public class ModulePermission
    {
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
        public Permission Permission { get; set; }
    }
}
