/*
 * Visitor entry with contact and name fields, current and original arrival and departure strings,
 * flags, notes and recurring days. MultipleEditImage, IsChecked and IsCheckBoxVisible are written
 * through ObservableObject's SetProperty, while the rest are plain auto-properties that raise no
 * change notification from this class.
 */
using System.Collections.Generic;
using DRATETIX.Entities;
using DRATETIX.Portable.Helpers;
using Xamarin.Forms;

namespace DRATETIX.Portable.Models
{
  public class VisitorModel : ObservableObject
  {
    ImageSource multipleEditImage;
    public int Id { get; set; }
    public string Name { get; set; }
    public string Mobile { get; set; }
    public string EmailId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string MobileNumber { get; set; }
    public string OriginalArrival { get; set; }
    public string OriginalDeparture { get; set; }
    /// <summary>
    /// Arrival and Departure sit alongside their Original copies; this class does not compare or
    /// sync them.
    /// </summary>
    public string Arrival { get; set; }
    public string Departure { get; set; }
    public bool IsPrivate { get; set; }
    public bool NotifyAtCheckIn { get; set; }
    public string GuestType { get; set; }
    public string Notes { get; set; }
    public bool IsBlocked { get; set; }
    public bool Enable { get; set; }
    public int AddedBy { get; set; }
    public bool IsUpcoming { get; set; }
    /// <summary>
    /// Starts as an empty list, so days can be added without a null check.
    /// </summary>
    public List<Days> Recurring { get; set; } = new List<Days>();
    public ImageSource MultipleEditImage
    {
      get { return multipleEditImage; }
      set { SetProperty(ref multipleEditImage, value); }
    }

    private bool isChecked;

    public bool IsChecked
    {
      get
      {
        return isChecked;
      }
      set
      {
        SetProperty(ref isChecked, value);
      }
    }

    private bool isCheckBoxVisible;

    public bool IsCheckBoxVisible
    {
      get
      {
        return isCheckBoxVisible;
      }
      set
      {
        SetProperty(ref isCheckBoxVisible, value);
      }
    }
  }
}
