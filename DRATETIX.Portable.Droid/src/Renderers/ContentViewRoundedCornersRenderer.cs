/*
 * Clips a ContentViewRoundedCorners and its children to a rounded rectangle. OnElementChanged
 * turns the element's CornerRadius from dp into pixels. OnSizeChanged then builds a clip path from
 * the current size and that radius, and Draw clips the canvas to the path before the base renderer
 * draws. Draw depends on both earlier steps having run first.
 */
using Android.Graphics;
using Android.Util;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Path = Android.Graphics.Path;

[assembly: ExportRenderer(typeof(ContentViewRoundedCorners), typeof(ContentViewRoundedCornersRenderer))]

namespace DRATETIX.Portable.Droid.Renderers
{
	internal class ContentViewRoundedCornersRenderer : VisualElementRenderer<ContentView>
    {

        /// <summary>
        /// Radius in pixels, scaled by screen density; for example, 8 dp at density 2.0 gives 16
        /// px.
        /// </summary>
        float _cornerRadius;

        RectF _bounds;
        Path _path;

        protected override void OnElementChanged(ElementChangedEventArgs<ContentView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                return;
            }

            var element = (ContentViewRoundedCorners)Element;
            _cornerRadius = TypedValue.ApplyDimension(ComplexUnitType.Dip, element.CornerRadius, Context.Resources.DisplayMetrics);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // The bounds are replaced when either the width or the height changes.
            if (w != oldw || h != oldh)
            {
                _bounds = new RectF(0, 0, w, h);
            }

            // The path is rebuilt on every size change, reusing the existing bounds when the size
            // is the same.
            _path = new Path();
            _path.Reset();
            _path.AddRoundRect(_bounds, _cornerRadius, _cornerRadius, Path.Direction.Cw);
            _path.Close();
        }

        public override void Draw(Canvas canvas)
        {
            try
            {
                canvas.Save();
                canvas.ClipPath(_path);
                base.Draw(canvas);
                canvas.Restore();
            }
            catch 
            {
            }

        }
    }
}
