/*
 * StackLayout carrying a bindable string of custom data, plus a ClickedButton event that callers
 * raise through OnClickedButton.
 */
using System;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomStackLayout : StackLayout
    {
        public static readonly BindableProperty CustomDataProperty =
            BindableProperty.Create(nameof(CustomData), typeof(string), typeof(CustomStackLayout), null, BindingMode.OneWay);
        public string CustomData
        {
            get => (string)GetValue(CustomDataProperty);
            set => SetValue(CustomDataProperty, value);
        }
        public event EventHandler<EventArgs> ClickedButton;

        /// <summary>
        /// Raises ClickedButton with this layout as sender and empty args. It does nothing when no
        /// handler is attached. Being virtual, subclasses can add work around the raise.
        /// </summary>
        public virtual void OnClickedButton()
        {
            if (ClickedButton != null)
            {
                ClickedButton(this, new EventArgs());
            }
        }
    }
}
