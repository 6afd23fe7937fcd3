/*
 * Carries the data gathered to add a staff member or vendor. This covers contact numbers and
 * email, a card id, start and end dates kept as strings, vehicle details, a photo as base64 text
 * and a category.
 */
using System.Collections.Generic;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Models
{
    public class AddStaffVendor
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MobileNumber { get; set; }
        public string EmailId { get; set; }
        public int CardId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string VehicleNumber { get; set; }
        public StaffVendor Category { get; set; }
        /// <summary>
        /// Maps integer keys to text values for extra fields beyond the fixed properties.
        /// </summary>
        public Dictionary<int, string> AuxField { get; set; }
        /// <summary>
        /// Holds a list of ids, so more than one access profile can be given.
        /// </summary>
        public List<int> AccessProfileId { get; set; }
        public int InstId { get; set; }
        public string Department { get; set; }
        public string AlternateNumber { get; set; }
        public string PrimaryNumber { get; set; }
        public string Title { get; set; }
        public string VehicleRegistration { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleState { get; set; }
        public string ImageBase64String { get; set; }
        public int StaffVendorId { get; set; }
    }
}
