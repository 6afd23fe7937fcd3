/*
 * Serves as the base for screen view models, giving them a busy flag, a title and a data store,
 * with change notification from SetProperty. When built with a BaseContentPage, the page's
 * Appearing and Disappearing events are routed to virtual hooks that subclasses override. Pages
 * that enable back-button override also get a command that hides the keyboard and then pops the
 * main page's navigation stack.
 */
using System;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    using System.Windows.Input;
    using DRATETIX.Portable.Extensions;
    using DRATETIX.Portable.Helpers;
    using DRATETIX.Portable.Models;
    using DRATETIX.Portable.Services;
    using DRATETIX.Portable.Views;

    public abstract class BaseViewModel : ObservableObject
    {
        protected INavigation _navigtion;

        private string title = string.Empty;
        private bool isBusy;
        private Page page;

        /// <summary>
        /// Resolved through DependencyService on every read; it is not cached in a field.
        /// </summary>
        public IDataStore<Item> DataStore => DependencyService.Get<IDataStore<Item>>();

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                this.SetProperty(ref this.isBusy, value);
            }
        }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        protected BaseContentPage CurrentPage { get; private set; }

        /// <summary>
        /// With a null page, CurrentPage stays null, no events are subscribed and
        /// CustomBackButtonCommand stays null.
        /// </summary>
        public BaseViewModel(BaseContentPage page = null)
        {
            if (page != null)
            {
                CurrentPage = page;
                CurrentPage.Appearing += CurrentPageOnAppearing;
                CurrentPage.Disappearing += CurrentPageOnDisappearing;

                if (CurrentPage.EnableBackButtonOverride)
                {
                    CustomBackButtonCommand = new BlockingCommand(this, async () =>
                    {
                        DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                        // The 50 ms pause separates the keyboard hide from the page pop.
                        await System.Threading.Tasks.Task.Delay(50);
                        await Application.Current.MainPage.Navigation.PopAsync();
                    });
                }
            }
        }

        /// <summary>
        /// Stores the page only, so CurrentPage stays null, no lifecycle hooks fire and no back
        /// command is built.
        /// </summary>
        public BaseViewModel(Page page)
        {
            this.page = page;
        }

        /// <summary>
        /// Empty by default; subclasses override it to react when the page becomes visible.
        /// </summary>
        protected virtual void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
        }

        protected virtual void CurrentPageOnDisappearing(object sender, EventArgs eventArgs)
        {
        }

        public ICommand CustomBackButtonCommand { get; set; }
    }
}
