using Xamarin.Forms;
using DRATETIX.Portable.Droid;
using Xamarin.Forms.Platform.Android;
using DRATETIX.Portable;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Views.Animations;
using Android.Graphics;

[assembly: ExportRenderer(typeof(DRATETIX.Portable.Renderers.ListViewRenderer), typeof(DRATETIX.Portable.Droid.Renderers.AndroidListViewRenderer))]

namespace DRATETIX.Portable.Droid.Renderers
{
    /// <summary>
    /// ListView renderer for the DRATETIX.Portable.Renderers.ListViewRenderer element;
    /// context-menu creation is left to the base renderer.
    /// </summary>
    public class AndroidListViewRenderer : ListViewRenderer
    {
        protected override void OnCreateContextMenu(Android.Views.IContextMenu menu)
        {
            base.OnCreateContextMenu(menu);
        }
    }
}
