/*
 * Defines the app-wide state object and small extensions of entity types. AppProperties gathers
 * session data: the security token, the user, registration and lock state, reader and device
 * settings, and community and apartment lists and counters. RequestServiceEx,
 * PropertyManagerDetailsEx and RegisterApartments each extend an entity type with a few extra
 * fields. They add nothing else to what they inherit.
 */
using System;
using System.Collections.Generic;
using DRATETIX.Entities;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Models
{
    public class AppProperties
    {
        public string SecurityToken { get; set; }
        public bool IsValidated { get; set; }
        public User UserData { get; set; }
        public DateTime RegisterationTime { get; set; }
        public bool IsRegistered { get; set; }
        public bool IsCommuniytyOrApartmentRegistered { get; set; }
        public int AttemptsRemaing { get; set; }
        public DateTime AccountLock { get; set; }
        /// <summary>
        /// Uses the extended request type, so each history entry also carries its IsToUpdate flag.
        /// </summary>
        public List<RequestServiceEx> ServiceHistoryList { get; set; }
        public bool GetReaderIsSuccess { get; set; }
        public string VirtualCard { get; set; }
        public DateTime WhiteListUpdateDate { get; set; }
        public string ReaderServiceUUID { get; set; }
        public short DeviceCalibration { get; set; }
        public string UserName { get; set; }
        public int SelectedReaderId { get; set; }
        public List<DeviceAttribute> DeviceAttributes { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public int NotificationCount { get; set; }
        public string DeviceRegistrationId { get; set; }
        public string PropertyManagerNo { get; set; }
        public string PropertyManagerEmail { get; set; }
        public List<Community> CommunityList { get; set; }
        public List<ApartmentDetails> ApartmentList { get; set; }
        /// <summary>
        /// Uses the extended type, so these details also carry a token, card data and a
        /// registration flag.
        /// </summary>
        public PropertyManagerDetailsEx PropertyManagerDetails { get; set; }
        /// <summary>
        /// Get resident apartments list
        /// </summary>
        public List<RegisterApartments> RegisterApartments { get; set; }
        public List<ResidentUnlockDoors> ResidentUnlockDoors { get; set; }
        public string DeviceOSVersion { get; set; }
        public bool IsGlimpsePermission { get; set; }
        public DateTime TemporaryPinTime { get; set; }
        public int ResendClickCount { get; set; }
        public bool IsDataLoaded { get; set; }
    }

    /// <summary>
    /// Adds one flag to RequestService; all other data comes from the base type.
    /// </summary>
    public class RequestServiceEx : RequestService
    {
        public bool IsToUpdate { get; set; }
    }

    /// <summary>
    /// Extends PropertyManagerDetails with session, enterprise, number and card fields. These
    /// include its own SecurityToken and IsRegistered, separate from the ones on AppProperties.
    /// </summary>
    public class PropertyManagerDetailsEx : PropertyManagerDetails
    {

        public string SecurityToken { get; set; }

        public int EnterpriseId { get; set; }

        /// <summary>
        /// Gets or sets the external number.
        /// </summary>
        /// <value>The external number.</value>
        public string ExternalNumber { get; set; }

        /// <summary>
        /// Gets or sets the community number.
        /// </summary>
        /// <value>The community number.</value>
        public string CommunityNumber { get; set; }

        /// <summary>
        /// Gets or sets the card identifier.
        /// </summary>
        /// <value>The card identifier.</value>
        public int CardId { get; set; }

        /// <summary>
        /// Gets or sets the virtual card.
        /// </summary>
        /// <value>The virtual card.</value>
        public string VirtualCard { get; set; }
        public int InstId { get; set; }

        /// <summary>
        /// Returns if user has already registered or not
        /// </summary>
        public bool IsRegistered { get; set; }
    }



    /// <summary>
    /// Adds community and apartment ids and names to a registration response.
    /// </summary>
    public class RegisterApartments : Entities.Response.RegisterUserResponse
    {
        public int CommunityId { get; set; }

        public string CommunityName { get; set; }

        public int ApartmentId { get; set; }

        public string ApartmentName { get; set; }
    }
}
