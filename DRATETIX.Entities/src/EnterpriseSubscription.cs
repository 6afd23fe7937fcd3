/*
 * Links an enterprise id to one module by id and name.
 */
namespace DRATETIX.Entities
{
    public class EnterpriseSubscription
    {
        public int EnterpriseId { get; set; }
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
    }
}
