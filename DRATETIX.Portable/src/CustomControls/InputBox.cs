/*
 * A StackLayout that wraps one text entry and exposes its text, placeholder, password masking,
 * font name, background and text color as its own bindable properties. The constructor builds the
 * children once. On iOS it adds an empty label, then an ExtendedEntry on every platform. Each
 * entry setting is bound back to this control as its source, so values set on the InputBox flow
 * into the entry, and typed text flows back into EntryText. Errors during construction are logged
 * instead of thrown.
 */
using System;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class InputBox :StackLayout
    {
        #region Bindable Propeties
        /// <summary>
        /// This string is used both to register the property and as the binding path in the
        /// constructor. The path is looked up by name on this control, so the string must match the
        /// EntryText property name.
        /// </summary>
        private static readonly string EntryTextPropertyName = "EntryText";
        /// <summary>
        /// The default is null. When the constructor binds the entry, that null value replaces the
        /// empty Text set on the entry until EntryText is given a value.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty = BindableProperty.Create(
        EntryTextPropertyName,
        typeof(string),
        typeof(InputBox),default(string),BindingMode.TwoWay, null, null, null, null, null);

        public string EntryText
        {
            get { return (string)GetValue(EntryTextProperty); }
            set { SetValue(EntryTextProperty, value); }
        }


        private static readonly string FontSizePropertyName = "FontSize";
        /// <summary>
        /// The default is the platform's Small named size for an Entry. It is computed once, when
        /// the static fields of InputBox are initialized.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
          FontSizePropertyName,
          typeof(double),
          typeof(InputBox),Device.GetNamedSize(NamedSize.Small,typeof(Entry)), BindingMode.TwoWay, null,FontSizePropertyChanged, null, null, null);

        public float FontSize
        {
            // The stored value is boxed as an object, so Convert.ToSingle is used to narrow it to
            // the float this property returns.
            get { return Convert.ToSingle(GetValue(FontSizeProperty)); }
            set { SetValue(FontSizeProperty, value); }
        }

        private static readonly string TextColorPropertyName = "TextColor";
        /// <summary>
        /// Text color defaults to black and reaches the inner entry through the TextColor binding.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
        TextColorPropertyName,
        typeof(Color),
        typeof(InputBox),Color.Black, BindingMode.TwoWay, null, null, null, null, null);

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        private static readonly string FontNamePropertyName = "FontName";
        public static readonly BindableProperty FontNameProperty = BindableProperty.Create(
        FontNamePropertyName,
        typeof(string),
        typeof(ExtendedEntry), string.Empty, BindingMode.TwoWay, null, null, null, null, null);

        private static readonly string CustomKeyboardPropertyName = "CustomKeyboard";
        /// <summary>
        /// The default keyboard is the Text member of CustomKeyboardEnum.
        /// </summary>
        public static readonly BindableProperty CustomKeyboardProperty = BindableProperty.Create(
        CustomKeyboardPropertyName,
        typeof(CustomKeyboardEnum),
        typeof(InputBox),CustomKeyboardEnum.Text, BindingMode.TwoWay, null, null, null, null, null);

        private static readonly string IsPasswordPropertyName = "IsPassword";
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
        IsPasswordPropertyName,
        typeof(bool),
        typeof(InputBox),false, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// Bound to the inner entry's IsPassword, so setting this masks the typed characters.
        /// </summary>
        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        private static readonly string LabelTextPropertyName = "LabelText";
        /// <summary>
        /// LabelText is shown as the entry's placeholder. The iOS label always has empty text, so
        /// it never displays this value.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
        LabelTextPropertyName,
        typeof(string),
        typeof(InputBox),default(string), BindingMode.TwoWay, null, null, null, null, null);

        public string LabelText
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        private static readonly string LabelHeightPropertyName = "LabelHeight";
        /// <summary>
        /// The default is the float 0.30.
        /// </summary>
        public static readonly BindableProperty LabelHeightProperty = BindableProperty.Create(
        LabelHeightPropertyName,
        typeof(float),
        typeof(InputBox), 0.30f, BindingMode.TwoWay, null, null, null, null, null);

        public float LabelHeight
        {
            get { return (float)GetValue(LabelHeightProperty); }
            set { SetValue(LabelHeightProperty, value); }
        }

        private static readonly string InfoMessagePropertyName = "InfoMessage";
        public static readonly BindableProperty InfoMessageProperty = BindableProperty.Create(
        InfoMessagePropertyName,
        typeof(string),
        typeof(InputBox),default(string), BindingMode.TwoWay, null, null, null, null, null);

        public string InfoMessage
        {
            get { return (string)GetValue(InfoMessageProperty); }
            set { SetValue(InfoMessageProperty, value); }
        }

        private static readonly string IconPropertyName = "Icon";
        /// <summary>
        /// Holds an Image element and defaults to null.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(
        IconPropertyName,
        typeof(Image),
        typeof(InputBox),
           default(Image), BindingMode.TwoWay, null, null, null, null, null);

        public Image Icon
        {
            get { return (Image)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        #endregion

        public InputBox()
        {
            try
            {
                // iOS gets an extra small empty label before the entry, so Children has two items
                // there and one elsewhere. The label is not stored in a field, so nothing here can
                // change its text later.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Children.Add(new Label()
                    {
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = string.Empty,
                        FontSize = 10,HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    });
                }
                // The entry starts centred with a fixed font size of 10 and empty text and
                // placeholder. The bindings below then overwrite the text and placeholder with
                // this control's values.
                var entry = new ExtendedEntry() { HorizontalTextAlignment = TextAlignment.Center, Text = string.Empty, Placeholder = string.Empty, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, FontSize =10 };
                // These bindings use this control as their explicit source, so they track this
                // control's properties whatever the BindingContext is.
                entry.SetBinding(Entry.TextProperty, new Binding(EntryTextPropertyName, source: this));
                entry.SetBinding(Entry.PlaceholderProperty, new Binding(LabelTextPropertyName, source: this));
                entry.SetBinding(Entry.IsPasswordProperty, new Binding(IsPasswordPropertyName, source: this));
                entry.SetBinding(ExtendedEntry.FontNameProperty, new Binding(FontNamePropertyName, source: this));
                // Binding to the inherited BackgroundColor gives the entry the same background as
                // the surrounding layout.
                entry.SetBinding(VisualElement.BackgroundColorProperty, new Binding(VisualElement.BackgroundColorProperty.PropertyName, source: this));
                entry.SetBinding(Entry.TextColorProperty, new Binding(TextColorPropertyName, source: this));
                // The entry is added last, so on iOS it sits below the empty label.
                Children.Add(entry);
            }
            catch (Exception e)
            {
				// Only the exception message is logged, tagged "InputBox". The constructor still
				// returns, possibly with only some of the children added.
				Helpers.LogWriter.WriteLog(Helpers.LogType.Error, "InputBox",e.Message);
            }
        }
        /// <summary>
        /// Called by the bindable property system after each FontSize change, with the old and new
        /// values.
        /// </summary>
        private static void FontSizePropertyChanged(BindableObject bindableobject, object oldValue, object newValue)
        {

        }
    }

}
