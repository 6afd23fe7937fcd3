/*
 * Page renderer that wires the Android toolbar to Xamarin.Forms messages. When an element attaches
 * while the navigation page's current page is HomePage, it hides the cart badge and subscribes to
 * badge-count and profile-image messages. On any other page it drops only the badge subscription.
 * Badge updates run on the main thread, and the profile image is read from a file and cropped to a
 * circle by GetRoundedCornerBitmap.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Widget;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.ViewModels;
using DRATETIX.Portable.Views;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DRATETIX.Portable.Droid.Renderers
{
	public class BaseContentPageRenderer : PageRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			try
			{

				base.OnElementChanged(e);
				if (App.NavPage != null && App.NavPage.CurrentPage is HomePage)
				{
					var toolbar = (Forms.Context as MainActivity)?.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
					var cartTextView = toolbar?.FindViewById<TextView>(Resource.Id.cart_badge);
					cartTextView.Visibility = Android.Views.ViewStates.Invisible;
					// Unsubscribing first keeps repeated OnElementChanged calls from stacking
					// duplicate handlers for this renderer.
					MessagingCenter.Unsubscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged");
					MessagingCenter.Subscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged", (arg1, badgeValue) =>
					{
						try
						{
							// UpdateBadgeCount touches Android views, so it is posted to the UI
							// thread.
							Device.BeginInvokeOnMainThread(() =>
							{
								UpdateBadgeCount(badgeValue);
							});
						}
						catch (Exception ex)
						{
							Console.WriteLine("BaseContentPageRenderer: OnElementChanged: ", ex);
						}

					}, null);

					MessagingCenter.Unsubscribe<HomeViewModel, string>(this, "ProfileChangeMessageForAndroid");
					MessagingCenter.Subscribe<HomeViewModel, string>(this, "ProfileChangeMessageForAndroid", (arg1, profileImage) =>
					{
						try
						{
							UpdateProfileImage(profileImage);
						}
						catch (Exception ex)
						{
							Console.WriteLine("BaseContentPageRenderer: OnElementChanged: ", ex);
						}

					}, null);
				}
				else
				{
					MessagingCenter.Unsubscribe<BadgeToolbarItem, int>(this, "MenuItemBadgeValueChanged");
				}
			}
			catch { }
		}

		private void UpdateBadgeCount(int newBadgeNumber)
		{
			try
			{
				var toolbar = (Forms.Context as MainActivity)?.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
				var cartTextView = toolbar?.FindViewById<TextView>(Resource.Id.cart_badge);
				if (cartTextView == null)
				{
					return;
				}
				// For example, 0 or a negative count hides the badge, 7 shows "7", and 150 shows
				// "99+".
				if (newBadgeNumber < 1)
				{
					cartTextView.Visibility = Android.Views.ViewStates.Invisible;
				}
				else
				{
					cartTextView.Visibility = Android.Views.ViewStates.Visible;
					if (newBadgeNumber > 99)
					{
						cartTextView.Text = "99+";
					}
					else
					{
						cartTextView.Text = newBadgeNumber.ToString();
					}

				}
			}
			catch { }
		}

		private void UpdateProfileImage(string profileImage)
		{
			try
			{
				// Empty paths and the placeholder file name leave the current picture unchanged.
				if (!string.IsNullOrEmpty(profileImage) && profileImage != "ic_avatar_placeholder.png")
				{
					var toolbar = (Forms.Context as MainActivity)?.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
					var userProfile = toolbar?.FindViewById<ImageView>(Resource.Id.imgProfilePic);
					if (userProfile == null)
					{
						return;
					}
					var data = System.IO.File.ReadAllBytes(profileImage);
					BitmapFactory.Options opt = new BitmapFactory.Options { InJustDecodeBounds = true };
					Bitmap bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
					bitmap = GetRoundedCornerBitmap(bitmap);
					userProfile.SetImageBitmap(bitmap);
				}
				// The subscription ends after the first profile message, so later messages are
				// ignored until OnElementChanged subscribes again.
				MessagingCenter.Unsubscribe<HomeViewModel, string>(this, "ProfileChangeMessageForAndroid");
			}
			catch { }
		}
		/// <summary>
		/// Returns a bitmap 8 pixels larger in each dimension, with the source drawn at offset 4
		/// and clipped to a centered circle. For example, 100x60 gives 108x68 with a circle
		/// centered at (54,34) and radius 30, so the sides of a non-square image are cut off.
		/// </summary>
		public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;
			int radius = Math.Min(height / 2, width / 2);
			Bitmap output = Bitmap.CreateBitmap(width + 8, height + 8, Bitmap.Config.Argb8888);
			Paint paint = new Paint();
			paint.AntiAlias = true;
			Canvas canvas = new Canvas(output);
			// Alpha 0 clears the canvas to transparent, so everything outside the circle stays
			// see-through.
			canvas.DrawARGB(0, 0, 0, 0);
			paint.SetStyle(Paint.Style.Fill);
			canvas.DrawCircle((width / 2) + 4, (height / 2) + 4, radius, paint);
			// SrcIn keeps source pixels only where the circle was painted.
			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
			canvas.DrawBitmap(bitmap, 4, 4, paint);
			paint.SetXfermode(null);
			return output;
		}
	}
}
