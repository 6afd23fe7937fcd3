/*
 * Request carrying a staff member's or vendor's contact and vehicle details, validity dates as
 * strings, category, InstId, access profiles, an image string and StaffVendorId.
 */
using System.Collections.Generic;

namespace DRATETIX.Entities.Request
{
    public class AddStaffVendorRequest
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
        /// Maps auxiliary field ids to their string values; it has no initializer, so it is null
        /// unless sent.
        /// </summary>
        public Dictionary<int, string> AuxFieldList { get; set; }
        /// <summary>
        /// Access profile ids as a plain list, likewise null unless sent.
        /// </summary>
        public List<int> AccessProfileIdList { get; set; }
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
