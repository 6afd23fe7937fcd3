/*
 * Holds card styling values as bindable properties: corner radius (default 3), background colour
 * (default white) and shadow size (default 0). It sizes itself from its content.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CardContentView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create<CardContentView, float>(p => p.CornerRadius, 3f);

        public float CornerRadius
        {
            get
            {
                return (float)(GetValue(CornerRadiusProperty));
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
        /// <summary>
        /// Declaring BackgroundColor again with its own bindable property hides the inherited one.
        /// Reads and writes made through this type therefore use this property, not
        /// VisualElement.BackgroundColorProperty.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create<CardContentView, Color>(p => p.BackgroundColor, Color.White);

        public Color BackgroundColor
        {
            get
            {
                return (Color)(GetValue(BackgroundColorProperty));
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }
        public static readonly BindableProperty ShadowSizeProperty =
            BindableProperty.Create<CardContentView, float>(p => p.ShadowSize, 0);

        public float ShadowSize
        {
            get
            {
                return (float)(GetValue(ShadowSizeProperty));
            }
            set
            {
                SetValue(ShadowSizeProperty, value);
            }
        }

        /// <summary>
        /// Measures exactly as its content does. With no content it asks for a fixed 100 by 100
        /// instead of collapsing to zero size.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            if (Content == null)
                return new SizeRequest(new Size(100, 100));
            return Content.Measure(widthConstraint, heightConstraint);
        }

    }
}
