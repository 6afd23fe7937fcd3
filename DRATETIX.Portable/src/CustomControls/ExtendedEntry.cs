/*
 * Entry with two bindable strings, a validation message and a font name. Both default to null and
 * bind one-way unless a binding says otherwise.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class ExtendedEntry : Entry
    {
        public ExtendedEntry()
        {
        }

        /// <summary>
        /// Only stored here: nothing in this class displays the message or checks the entered text
        /// against it.
        /// </summary>
        public static readonly BindableProperty ValidationMessageProperty =
            BindableProperty.Create(nameof(ValidationMessage), typeof(string), typeof(ExtendedEntry), null, BindingMode.OneWay);
        public string ValidationMessage
        {
            get => (string)GetValue(ValidationMessageProperty);
            set => SetValue(ValidationMessageProperty, value);
        }
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedEntry), null, BindingMode.OneWay);
        public string FontName
        {
            get => (string)GetValue(FontNameProperty);
            set => SetValue(FontNameProperty, value);
        }


    }
}
