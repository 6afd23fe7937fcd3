/*
 * Renders a CardContentView as an Android support CardView that also acts as its own Forms
 * renderer. SetElement moves the property-changed handler from the old element to the new one and
 * rebuilds the children with a fresh tracker and packager. It then copies padding, corner radius,
 * background color and shadow size onto the card and raises ElementChanged. After that,
 * HandlePropertyChanged updates only the card property that matches the changed element property.
 * Forms sizes the card through GetDesiredSize and lays it out through the tracker created in
 * SetElement.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.Droid.Renderers;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;


[assembly: ExportRenderer(typeof(CardContentView), typeof(CardViewRenderer))]

namespace DRATETIX.Portable.Droid.Renderers
{
    /// <summary>
    /// Hosts CardContentView in a support CardView, turning padding, corner radius, background
    /// color and shadow size into card properties.
    /// </summary>
    public class CardViewRenderer : Android.Support.V7.Widget.CardView, IVisualElementRenderer
    {
        bool init;

        ViewGroup packed;
      
        public CardViewRenderer() : base(Forms.Context) { packed = this; }

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(VisualElement element)
        {
            try
            {
                // The previous element is kept so its handler can be removed and it can be passed
                // to ElementChanged.
                var oldElement = this.Element;
                if (oldElement != null)
                    oldElement.PropertyChanged -= HandlePropertyChanged;

                this.Element = element;

                if (this.Element != null)
                    this.Element.PropertyChanged += HandlePropertyChanged;

                // Child views are cleared and built again by a new packager each time an element
                // is set.
                ViewGroup.RemoveAllViews();
                // The tracker must exist before UpdateLayout or a Content change can do any layout
                // work. The packager then loads native views for the element's children.
                Tracker = new VisualElementTracker(this);
                Packager = new VisualElementPackager(this);
                Packager.Load();

                // Compat padding reserves space for the shadow so the card does not overlap its
                // neighbours.
                UseCompatPadding = true;
                // Each padding value is cast to int, so a fractional value is truncated; for
                // example, 12.7 becomes 12.
                SetContentPadding((int)TheView.Padding.Left, (int)TheView.Padding.Top, (int)TheView.Padding.Right, (int)TheView.Padding.Bottom);

                Radius = TheView.CornerRadius;
                SetCardBackgroundColor(TheView.BackgroundColor.ToAndroid());
                CardElevation = TheView.ShadowSize;
                // Raised last, so listeners see the card fully set up; on the first call the old
                // element is null.
                ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, Element));
            }
            catch(System.Exception ex)
            {

            }
        }

        public CardContentView TheView
        {
            get
            {
                // Returns null when no element is set; an element of any other type makes the cast
                // throw.
                if(Element!=null)
                    return (CardContentView)this.Element;
                return null;
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A new Content only triggers a layout pass through the tracker; the packager is
                // not loaded again here.
                if (e.PropertyName == "Content")
                    Tracker.UpdateLayout();
                else if (e.PropertyName == Layout.PaddingProperty.PropertyName)
                    SetContentPadding((int)TheView.Padding.Left, (int)TheView.Padding.Top, (int)TheView.Padding.Right, (int)TheView.Padding.Bottom);
                else if (e.PropertyName == CardContentView.CornerRadiusProperty.PropertyName)
                {
                    Radius = TheView.CornerRadius;
                }
                else if (e.PropertyName == CardContentView.BackgroundColorProperty.PropertyName)
                {
                    var color = TheView.BackgroundColor;
                    SetCardBackgroundColor(TheView.BackgroundColor.ToAndroid());
                }
                else if (e.PropertyName == CardContentView.ShadowSizeProperty.PropertyName)
                {
                    CardElevation = TheView.ShadowSize;
                }
            }
            catch
            {
            }
        }

        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // packed refers to the card itself, so the card is measured whenever Forms asks for
            // its size.
            packed.Measure(widthConstraint, heightConstraint);
            // The card's measured pixel size is returned as the request, with no separate minimum
            // size.
            return new SizeRequest(new Size(packed.MeasuredWidth, packed.MeasuredHeight));
        }

        public void UpdateLayout()
        {
            // Before the first SetElement there is no tracker, so a layout request is ignored.
            if (Tracker == null)
                return;

            Tracker.UpdateLayout();
        }

        public void SetLabelFor(int? id)
        {

        }

        public VisualElementTracker Tracker { get; private set; }

        public VisualElementPackager Packager { get; private set; }

        public ViewGroup ViewGroup
        {
            get { return this; }
        }

        public VisualElement Element { get; private set; }
        public View View
        {
            get { return this; }
        }
    }
}
