/*
 * Returns cards as a list of id and number pairs.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class GetCardNumberResponse
    {
        public List<GetCardNumber> GetCardList { get; set; }
    }
}
