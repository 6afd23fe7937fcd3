using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace DRATETIX.Portable.Droid
{
    /// <summary>
    /// Touch listener for a list nested in a ScrollView. It lets the list keep the gesture while
    /// the finger is down, then hands scrolling back to the parent.
    /// </summary>
    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        #region public methods implementing IOnTouchListener interface.

        public bool OnTouch(View v, MotionEvent e)
        {
            //Prevent the parent ScrollView from intercepting touch events.
            v.Parent?.RequestDisallowInterceptTouchEvent(true);

            //Allow ScrollView to intercept touch events once the nested ListView's event is done.
            if ((e.Action & MotionEventActions.Up) != 0 && (e.ActionMasked & MotionEventActions.Up) != 0)
            {
                // Re-enable parent interception on the up event. Without this, the ScrollView
                // would stay locked after the first touch on the list.
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }
            //Do not consume the event so that it will be passed on to targeted ListView.
            return false;
        }

        #endregion
    }
}
