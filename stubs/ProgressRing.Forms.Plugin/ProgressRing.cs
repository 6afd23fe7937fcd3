// Stands in for ProgressRing.Forms.Plugin: ProgressRing is a plain ProgressBar with the ring's bindable properties.
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing));

        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(ProgressRing));

        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing));

        public double RingThickness
        {
            get { return (double)GetValue(RingThicknessProperty); }
            set { SetValue(RingThicknessProperty, value); }
        }

        public Color RingBaseColor
        {
            get { return (Color)GetValue(RingBaseColorProperty); }
            set { SetValue(RingBaseColorProperty, value); }
        }

        public Color RingProgressColor
        {
            get { return (Color)GetValue(RingProgressColorProperty); }
            set { SetValue(RingProgressColorProperty, value); }
        }
    }
}
