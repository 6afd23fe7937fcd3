/*
 * Entry extended with bindable values: a return-key type (default Done), a view to focus next, a
 * done command and an integer text length. OnNext moves focus on to NextView when one is set.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Registered under the name "ReturnKeyType", the same string as ReturnKeyPropertyName, so
        /// checks by name against that constant match this property.
        /// </summary>
        public static readonly BindableProperty ReturnKeyTypeProperty =
            BindableProperty.Create("ReturnKeyType", typeof(ReturnKeyTypes), typeof(CustomEntry), ReturnKeyTypes.Done, BindingMode.OneWay);

        public CustomEntry()
        {
        }

        public ReturnKeyTypes ReturnKeyType
        {
            get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        public static readonly BindableProperty NextViewProperty =
            BindableProperty.Create(nameof(NextView), typeof(View), typeof(CustomEntry), null, BindingMode.OneWay);

        public View NextView
        {
            get => (View)GetValue(NextViewProperty);
            set => SetValue(NextViewProperty, value);
        }

        /// <summary>
        /// The property below reads and writes DoneCommandProperty, so bindings to it reach
        /// it.
        /// </summary>
        public static readonly BindableProperty DoneCommandProperty =
            BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(CustomEntry), null, BindingMode.OneWay);
        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set => SetValue(DoneCommandProperty, value);
        }

        /// <summary>
        /// Must stay equal to the name used when ReturnKeyTypeProperty is registered, because
        /// property-changed notifications carry that registered name.
        /// </summary>
        public const string ReturnKeyPropertyName = "ReturnKeyType";

        /// <summary>
        /// Int with default 0. Nothing in this class ties it to Text, so it changes only when it is
        /// set or bound.
        /// </summary>
        public static readonly BindableProperty TextLengthProperty =
            BindableProperty.Create("TextLength", typeof(int), typeof(CustomEntry), default(int), BindingMode.OneWay);

        public int TextLength
        {
            get => (int)GetValue(TextLengthProperty);
            set => SetValue(TextLengthProperty, value);
        }

        /// <summary>
        /// Does nothing when NextView is null. Focus reports false when the view cannot take focus,
        /// and that result is ignored here.
        /// </summary>
        public void OnNext()
        {
            NextView?.Focus();
        }
    }
}
