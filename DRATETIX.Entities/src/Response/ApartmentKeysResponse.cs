/*
 * Returns the ApartmentKeys entries as a list, null unless set.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class ApartmentKeysResponse
    {
        public List<ApartmentKeys> ApartmentKeysList { get; set; }
    }
}
