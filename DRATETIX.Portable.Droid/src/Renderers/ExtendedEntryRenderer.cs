/*
 * Renders ExtendedEntry by inflating the TextBox layout and working through the TextInputLayout
 * inside it, which shows the placeholder as a hint and the validation message as an error. The
 * first element pushes every property onto the native view, and later property changes re-apply
 * only the matching setting. Text flows both ways: native edits are written to Element.Text, which
 * raises a Text change and calls SetText. SetText writes nothing when the two texts already match,
 * which ends the loop.
 */
using System;
using System.ComponentModel;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using DRATETIX.Portable;
using DRATETIX.Portable.Droid.Renderers;
using DRATETIX.Portable.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using View = Android.Views.View;
using TextChangedEventArgs = Android.Text.TextChangedEventArgs;

[assembly: ExportRenderer(typeof(ExtendedEntry), typeof(ExtendedEntryRenderer))]
namespace DRATETIX.Portable.Droid.Renderers
{
    public class ExtendedEntryRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<ExtendedEntry, View>
    {
        private TextInputLayout _nativeView;
        /// <summary>
        /// Looked up lazily, on first access after SetNativeControl has placed the inflated layout
        /// in this renderer; caching means TextChanged is subscribed only once.
        /// </summary>
        private TextInputLayout NativeView
        {
            get { return _nativeView ?? (_nativeView = InitializeNativeView()); }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedEntry> e)
        {
            base.OnElementChanged(e);


            // The native view is built only on first attachment, and every setter runs once so the
            // field starts in step with the element.
            if (e.OldElement == null)
            {
                var nativeControl = CreateNativeControl();
                SetNativeControl(nativeControl);


                SetText();
                SetError();
                SetHintText();
                SetBackgroundColor();
                SetTextColor();
                SetIsPassword();
                // Error display is switched on after SetError has already assigned any message.
                NativeView.ErrorEnabled = true;
            }
        }
        /// <summary>
        /// Each property maps to one setter; for example, a change to ValidationMessage updates
        /// only the error text.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Entry.PlaceholderProperty.PropertyName)
                SetHintText();

            if (e.PropertyName == ExtendedEntry.ValidationMessageProperty.PropertyName)
                SetError();

            if (e.PropertyName == Entry.TextColorProperty.PropertyName)
                SetTextColor();

            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                SetBackgroundColor();

            if (e.PropertyName == Entry.IsPasswordProperty.PropertyName)
                SetIsPassword();

            if (e.PropertyName == Entry.TextProperty.PropertyName)
                SetText();
        }

        /// <summary>
        /// Example: typing "c" after "ab" gives Start 2 and AfterCount 1, so the caret lands at
        /// position 3.
        /// </summary>
        private void EditTextOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            try
            {
                Element.Text = Convert.ToString(textChangedEventArgs.Text);
                // Writing Text back to the element raises a TextProperty change, which calls
                // SetText; the caret is placed just after the edited characters.
                NativeView.EditText.SetSelection(textChangedEventArgs.Start + textChangedEventArgs.AfterCount);
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// When the element's text came from the EditText, the two are equal and nothing is
        /// written, so the caret placed by EditTextOnTextChanged is kept.
        /// </summary>
        private void SetText()
        {
            if (NativeView.EditText.Text != Element.Text)
                NativeView.EditText.Text = Element.Text;
        }

        /// <summary>
        /// A null or whitespace message clears the error; a message such as "Required" is shown
        /// under the field.
        /// </summary>
        private void SetError()
        {
            var element = Element;
            var error = element.ValidationMessage;

            if (string.IsNullOrWhiteSpace(error))
                NativeView.Error = string.Empty;
            else
                NativeView.Error = error;
        }

        private void SetIsPassword()
        {
            // Turning IsPassword off switches the field back to plain text input.
            NativeView.EditText.InputType = Element.IsPassword
                ? InputTypes.ClassText | InputTypes.TextVariationPassword
                : InputTypes.ClassText;
        }

        public void SetBackgroundColor()
        {
            NativeView.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
        }

        private void SetHintText()
        {
            NativeView.Hint = Element.Placeholder;
        }

        /// <summary>
        /// For Color.Default, the EditText's current colour list is applied again, keeping the
        /// theme colour.
        /// </summary>
        private void SetTextColor()
        {
            if (Element.TextColor == Color.Default)
                NativeView.EditText.SetTextColor(NativeView.EditText.TextColors);
            else
                NativeView.EditText.SetTextColor(Element.TextColor.ToAndroid());
        }
        /// <summary>
        /// Throws if the inflated layout has no view with the textinputlayout id.
        /// </summary>
        private TextInputLayout InitializeNativeView()
        {
            var txtInputlayout = FindViewById<TextInputLayout>(Resource.Id.textinputlayout);
            txtInputlayout.EditText.TextChanged += EditTextOnTextChanged;
            return txtInputlayout;
        }
         

        /// <summary>
        /// Inflated with no parent, so the layout parameters come from this renderer rather than
        /// from the XML root.
        /// </summary>
        protected override View CreateNativeControl()
        {
            return LayoutInflater.From(Context).Inflate(Resource.Layout.TextBox, null);
        }

    }
}
