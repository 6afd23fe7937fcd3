/*
 * Base class for observable data objects. Each new instance gets a fresh GUID string as its Id,
 * and callers can overwrite it through the setter.
 */
using System;
using DRATETIX.Portable.Helpers;
using Newtonsoft.Json;

namespace DRATETIX.Portable.Models
{
    public class BaseDataObject : ObservableObject

    {
        public BaseDataObject()
        {
            Id = Guid.NewGuid().ToString();

        }
        public string Id { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public DateTimeOffset UpdatedAt { get; set; }

        public string AzureVersion { get; set; }
    }
}
