/*
 * Touch listener that asks parent views not to intercept touches, so the view keeps gestures such
 * as inner scrolling. It lifts that request when the action carries the Up bit, and returns false
 * so the view still handles each event itself.
 */
using System;
using Android.Runtime;
using Android.Views;

namespace DRATETIX.Portable.Droid.Renderers
{
    public class DroidTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {   
        public bool OnTouch(View v, MotionEvent e)
        {
           

            v.Parent?.RequestDisallowInterceptTouchEvent(true);

            if ((e.Action & MotionEventActions.Up) != 0 && (e.ActionMasked & MotionEventActions.Up) != 0)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }
            
            return false;
        }
    }
}
