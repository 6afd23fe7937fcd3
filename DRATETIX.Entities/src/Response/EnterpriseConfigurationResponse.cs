/*
 * Returns enterprise configuration as a list of key-value entries.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Response
{
    public class EnterpriseConfigurationResponse
    {
        public List<KeyValueResponse> EnterpriseConfigurations { get; set; }
    }
}
