/*
 * Plain model of a user's profile: community, apartment and company ids and names, contact and
 * name fields, PIN, card ids, enterprise id, app versions, preference flags, move dates, and user
 * and resident types.
 */
using System;
using DRATETIX.Entities;

namespace DRATETIX.Portable.Models
{
  public class User 
  {
    public bool IsPropertyManager { get; set; }
    public string ProfileImageUrl { get; set; }
    public string ProfileImageName { get; set; }
    public string CommunityName { get; set; }
    public string CommunityNumber { get; set; }
    public string ApartmentName { get; set; }
    public int ApartmentId { get; set; }
    public UserType UserType { get; set; }
    public string Email { get; set; }
    public int CommunityId { get; set; }
    public int CompanyId { get; set; }
    public string UserName { get; set; }
    public string UserPhoneNo { get; set; }
    public string UserAddress { get; set; }
    /// <summary>
    /// A string, so leading zeros in the value are kept.
    /// </summary>
    public string UserPIN { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    /// <summary>
    /// An int here while DataModel.CardID is a string, so moving values between them needs
    /// conversion.
    /// </summary>
    public int CardId { get; set; }
    public string ExternalNumber { get; set; }
    public int EnterpriseId { get; set; }
    public string CurrentAppVersion { get; set; }
    public bool UserPrefernceSaved { get; set; }
    public bool NotiPreference { get; set; }
    public int CardHolderId { get; set; }
    /// <summary>
    /// Both move dates read DateTime.MinValue until set.
    /// </summary>
    public DateTime MoveInDate { get; set; }
    public DateTime MoveOutDate { get; set; }
    public string AppLatestVersion { get; set; }
    public bool IsRemoteGeoence { get; set; }
    public ResidentType ResidentType { get; set; }
  }
}
