/*
 * Display model for one resident, with contact details, apartment, a Xamarin.Forms ImageSource,
 * resident type and access profile text. Move-in, move-out and the friends-and-family and pet
 * counts are kept as strings, not as dates or numbers.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.Models
{
    public class ResidentDetailModel
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string MobileNo { get; set; }
        public string EmailID { get; set; }
        public string ApartmentNo { get; set; }
        public string ApartmentName { get; set; }
        public ImageSource ImageUrl { get; set; }
        public string MoveIn { get; set; }
        public string MoveOut { get; set; }
        public string ResidentType { get; set; }
        public string AccessProfilePermissions { get; set; }
        public string FriendsFamilyCount { get; set; }
        public string PetsCount { get; set; }
    }
}
