/*
 * Shows home-page toolbar controls only while HomePage is the current navigation page. On each
 * layout pass, two flags make each switch between home and any other page run once. Leaving home
 * hides the notification area and drops the badge subscription. Arriving home shows the area and
 * subscribes to "MenuItemBadgeValueChanged" messages from BadgeToolbarItem, updating the badge on
 * the main thread. It also wires the notification and profile images to HomeViewModel's commands.
 * Exceptions are logged, and the base layout then does not run.
 */
using System;
using System.Windows.Input;
using Android.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: ExportRenderer(typeof(CustomNavigation), typeof(CustomNavigationPageRenderer))]

namespace DRATETIX.Portable.Droid.Renderers
{
    public class CustomNavigationPageRenderer :NavigationPageRenderer
    {
        /// <summary>
        /// Badge text view looked up on the toolbar when home is set up; UpdateBadgeCount does
        /// nothing while this is null.
        /// </summary>
        TextView _badgeView;
        /// <summary>
        /// Captured from HomeViewModel on each home set-up; the click handlers run whatever these
        /// hold at click time.
        /// </summary>
        ICommand NotifcationCommand, ProfileCommand;
        /// <summary>
        /// isExcuted marks that the non-home state has been applied, and isExcutedForHome marks
        /// that the home state has. After the first switch exactly one of them is true, which stops
        /// every later layout pass from redoing the work.
        /// </summary>
        private bool isExcuted;
        private bool isExcutedForHome;

        public override void OnViewAdded(Android.Views.View child)
        {
            base.OnViewAdded(child);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                // With no current page or no Android context, layout goes straight to the base
                // with no toolbar changes.
                if (App.NavPage?.CurrentPage == null || Forms.Context == null)
                {
                    base.OnLayout(changed, l, t, r, b);
                    return;
                }

                // If the context is not MainActivity, the toolbar and every lookup on it come back
                // null, and each view step below is skipped.
                var toolBar = (Forms.Context as MainActivity)?.FindViewById<Toolbar>(Resource.Id.toolbar);
                var notifications = toolBar?.FindViewById<RelativeLayout>(Resource.Id.notification);
                // Example: starting on HomePage, this test fails and the home branch runs, setting
                // isExcutedForHome. Moving to another page then passes this test once and sets
                // isExcuted. Returning home fails it again, and since isExcutedForHome was
                // cleared, the home branch runs again.
                if (!isExcuted && !(App.NavPage.CurrentPage is HomePage))
                {
                    if(notifications!=null)
                        notifications.Visibility = ViewStates.Gone;
                    isExcuted = true;
                    isExcutedForHome = false;
                    // While off the home page, badge messages are no longer received.
                    MessagingCenter.Unsubscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged");
                }
                else if(!isExcutedForHome)
                {
                    if (App.NavPage?.CurrentPage != null && App.NavPage?.CurrentPage is HomePage && Forms.Context != null)
                    {
                        if(notifications!=null)
                            notifications.Visibility = ViewStates.Visible;
                        var viewModel = (App.NavPage.CurrentPage as HomePage)?.BindingContext as HomeViewModel;
                        // Unsubscribing first means repeated returns to home leave a single
                        // subscription, not a stack of them.
                        MessagingCenter.Unsubscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged");
                        MessagingCenter.Subscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged",
                            (arg1, badgeValue) =>
                            {
                                try
                                {
                                    // Posting to the main thread means the TextView is changed on
                                    // the UI thread, whatever thread sent the message.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        UpdateBadgeCount(badgeValue);
                                    });

                                }
                                catch (Exception ex)
                                {
                                    System.Console.WriteLine("CustomNavigationPageRenderer: OnLayout: {0}", ex);
                                }
                            });

                        NotifcationCommand = viewModel?.NotificationCommand;
                        ProfileCommand = viewModel?.NavigateToAccountCommand;
                        _badgeView = toolBar?.FindViewById<TextView>(Resource.Id.txt_badge);
                        var imgNotification = toolBar?.FindViewById<ImageView>(Resource.Id.notificationImageView);
                        var imgViewProfile = toolBar?.FindViewById<ImageView>(Resource.Id.profileImageView);
                        if(imgNotification!=null)
                        {
                            // Removing before adding keeps one handler per image, even when home
                            // is set up again with the same views.
                            imgNotification.Click -= NotificationClick;
                            imgNotification.Click += NotificationClick;
                        }
                        if(imgViewProfile!=null)
                        {
                            imgViewProfile.Click -= ProfileClick;
                            imgViewProfile.Click += ProfileClick;
                        }
                        isExcutedForHome = true;
                        isExcuted = false;

                    }
                }
                
                base.OnLayout(changed, l, t, r, b);
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("Galdarix",e.Message);
            }

        }


        private void NotificationClick(object sender,EventArgs e)
        {
            NotifcationCommand.Execute(null); 
        }

        private void ProfileClick(object sender, EventArgs e)
        {
            ProfileCommand.Execute(null);
        }

        /// <summary>
        /// Values below 1 hide the badge but keep its space. Values from 1 to 99 show the number,
        /// and anything above shows "99+", so 150 displays "99+".
        /// </summary>
        void UpdateBadgeCount(int newBadgeNumber)
        {
            if (_badgeView == null)
                return;

            if (newBadgeNumber < 1)
            {
                _badgeView.Visibility = ViewStates.Invisible;
                return;
            }

            _badgeView.Visibility = ViewStates.Visible;

            if (newBadgeNumber > 99)
            {
                _badgeView.Text = "99+";
                return;
            }

            _badgeView.Text = newBadgeNumber.ToString();
        }
    }
}
