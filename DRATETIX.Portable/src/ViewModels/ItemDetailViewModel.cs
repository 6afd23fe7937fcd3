/*
 * Holds the item shown on a detail page, sets the page title from that item's text, and keeps a
 * bindable quantity that starts at 1.
 */
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        int quantity = 1;

        public ItemDetailViewModel(BaseContentPage page,Item item = null):base(page)
        {
            // With no item passed, both the title and Item are null.
            Title = item?.Text;
            Item = item;
        }

        public int Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value); }
        }
    }
}
