/*
 * Display model for one contact with name, mobile number, email and a Xamarin.Forms ImageSource
 * picture.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.Models
{
    public class FriendsFamilyDetailsModel
    {
        public string Name { get; set; }
        public string MobileNo { get; set; }
        public string EmailId { get; set; }
        public ImageSource ImageUrl { get; set; }

    }
}
