using System;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DRATETIX.Portable.Views
{
    /// <summary>
    /// Adds an item: Save sends it to ItemsViewModel with the "AddItem" message and goes back.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : BaseContentPage
    {
        public Item Item { get; set; }

        public NewItemPage()
        {
            InitializeComponent();
            Item = new Item();
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                MessagingCenter.Send(this, "AddItem", Item);
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Save_Clicked", ex.Message, ex, false);
            }
        }
    }
}
