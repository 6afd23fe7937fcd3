/*
 * Registered with DependencyService as the Android IContextManager. Closing the context menu
 * finishes the ActionMode last stored in the static LastActionMode, and does nothing when none is
 * stored.
 */
using Android.OS;
using Android.Support.V7.App;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.Interfaces;
using Xamarin.Forms;
using Android.Support.V7.View;
using ActionMode = Android.Support.V7.View.ActionMode;

[assembly: Dependency(typeof(ContextManagerRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    public class ContextManagerRenderer : IContextManager
    {
        public static ActionMode LastActionMode { get; set; }

        public void CloseLastContextMenu()
        {
            LastActionMode?.Finish();
        }
    }
}
