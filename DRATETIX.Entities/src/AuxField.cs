/*
 * Describes one auxiliary field: its id, name, type and applicability, plus a list of string
 * values that stays null until set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities
{
    public class AuxField
    {
        public int AuxFieldId { get; set; }
        public string AuxFieldName { get; set; }
        public AuxFieldType FieldType { get; set; }
        public List<string> Values { get; set; }
        public AuxFieldApplicability FieldApplicability { get; set; }
    }
}
