/*
 * Long-click listener that returns true, consuming every long press so no other long-click
 * handling runs.
 */
using System;
using Android.Runtime;

namespace DRATETIX.Portable.Droid.Renderers
{
    public class DroidLongClickListener : Java.Lang.Object, Android.Views.View.IOnLongClickListener
    {
        public bool OnLongClick(Android.Views.View v)
        {
            return true;
        }
    }
}
