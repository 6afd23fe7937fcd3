/*
 * Platform effect that underlines the native TextView behind a Label. It sets the UnderlineText
 * paint flag when attached and clears it when detached. It registers under the EffectNamespace
 * resolution group and its class name. Changes to Text or FormattedText set the flag again.
 */
using System;
using Android.Graphics;
using Android.Widget;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName(DRATETIX.Portable.CustomControls.UnderlineEffect.EffectNamespace)]
[assembly: ExportEffect(typeof(DRATETIX.Portable.Droid.Renderers.UnderlineEffect), nameof(DRATETIX.Portable.Droid.Renderers.UnderlineEffect))]

namespace DRATETIX.Portable.Droid.Renderers
{
    /// <summary>
    /// Underlines the TextView behind a Label, resolved as "DRATETIX.Portable.UnderlineEffect".
    /// </summary>
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }
        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            // Only text-related changes re-apply the underline; other property changes leave the
            // paint flags as they are.
            if (args.PropertyName == Label.TextProperty.PropertyName ||
                args.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                SetUnderline(true);
            }
        }

        /// <summary>
        /// The OR sets only the underline bit and the AND with its complement clears only that bit,
        /// so other paint flags such as anti-aliasing stay as they were.
        /// </summary>
        void SetUnderline(bool underlined)
        {
            try
            {
                // A Control that is not a TextView fails this cast; the message is written to the
                // console and nothing is changed.
                var textView = (Android.Widget.TextView)Control;
                if (underlined)
                    textView.PaintFlags |= PaintFlags.UnderlineText;
                else
                    textView.PaintFlags &= ~PaintFlags.UnderlineText;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Cannot underline Label. Error: {0}", ex.Message);
            }
        }
    }
}
