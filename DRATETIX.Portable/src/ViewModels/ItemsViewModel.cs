/*
 * Keeps the observable list of items behind the browse page. It loads the list from DataStore on
 * command and adds items announced by the new-item page through MessagingCenter.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using DRATETIX.Portable.Models;
using DRATETIX.Portable.Views;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Common;

namespace DRATETIX.Portable.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel(BaseContentPage page) : base(page)
        {

            Title = "Browse";
            Items = new ObservableRangeCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // Each item published under "AddItem" by a NewItemPage is shown in the list first and
            // then saved to DataStore.
            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                Items.Add(item);
                await DataStore.AddItemAsync(item);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            // An IsBusy guard makes a load that starts while another is running return at once, so
            // the two can't interleave Clear and ReplaceRange.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Clearing before the await empties the list while the fetch runs, so a failed
                // load leaves it empty.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                Items.ReplaceRange(items);
            }
            catch (Exception ex)
            {
                // On failure, an alert is broadcast under the "message" key for whoever
                // subscribes, and the exception is logged.
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert { Title = "Error", Message = "Unable to load items.", Cancel = "OK" },"message");
                LogWriter.WriteLog(LogType.Error, "ExecuteLoadItemsCommand", "Error while loading items", ex);

            }
            finally
            {
                // Resetting IsBusy in finally lets later loads run after an error.
                IsBusy = false;
            }
        }
    }
}
