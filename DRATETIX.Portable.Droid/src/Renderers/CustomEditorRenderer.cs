/*
 * Replaces the renderer for every Xamarin.Forms Editor. On first attachment it swaps the
 * background for a gray outlined rectangle and turns on inset scrollbars and scrolling movement.
 * It also installs DroidTouchListener, which keeps parent views from taking over the touch so the
 * text can scroll inside a scrolling page. On Android N Samsung devices, long presses are consumed
 * as well. Any exception during set-up is swallowed.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            try
            {
                base.OnElementChanged(e);
                if (base.Control == null)
                {
                    return;
                }
                // Styling runs only when the renderer is first given an element, not when it moves
                // from an old element to a new one.
                if (e.OldElement == null)
                {
                    Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    var gd = new Android.Graphics.Drawables.ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
                    gd.Paint.Color = Xamarin.Forms.Color.Gray.ToAndroid();
                    gd.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                    Control.Background = gd;
                    Control.OverScrollMode = OverScrollMode.Always;
                    Control.ScrollBarStyle = ScrollbarStyles.InsideInset;
                    Control.SetOnTouchListener(new DroidTouchListener());
                    // Matches only API level N with manufacturer "samsung" in any letter case;
                    // DroidLongClickListener returns true, so the long press goes no further.
                    if (Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.N
                        && Android.OS.Build.Manufacturer.Equals("samsung", StringComparison.OrdinalIgnoreCase))
                        Control.SetOnLongClickListener(new DroidLongClickListener());

                    Control.VerticalScrollBarEnabled = true;
                    Control.MovementMethod = Android.Text.Method.ScrollingMovementMethod.Instance;
                    Control.ScrollBarStyle = ScrollbarStyles.InsideInset;
                    // An empty attribute set still yields a TypedArray for InitializeScrollbars,
                    // which is then recycled so it goes back to the pool.
                    TypedArray defStyle = Control.Context.Theme.ObtainStyledAttributes(new int[] { });
                    if (defStyle != null)
                    {
                        InitializeScrollbars(defStyle);
                        defStyle.Recycle();
                    }
                }
           }
            catch(Exception ex)
            {

            }
        }
    }
}
