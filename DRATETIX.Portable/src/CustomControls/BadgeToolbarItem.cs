/*
 * Gives a toolbar item a bindable integer badge count, which defaults to 0 and binds two-way.
 * Changes are broadcast through MessagingCenter under BadgeValueChangedMessage, with the item as
 * sender and the new count as argument, so code that draws the badge can subscribe.
 */
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class BadgeToolbarItem:ToolbarItem
    {
        public int BadgeValue
        {
            get { return (int)GetValue(BadgeValueProperty); }
            set { SetValue(BadgeValueProperty, value); }
        }

        public static BindableProperty BadgeValueProperty =
            BindableProperty.Create("BadgeValue", typeof(int), typeof(BadgeToolbarItem), 0, BindingMode.TwoWay,
            propertyChanged: BadgeValuePropertyChanged);

        private static void BadgeValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (BadgeToolbarItem)bindable;
            if (oldValue != newValue)
            {
                MessagingCenter.Send(item, BadgeValueChangedMessage, (int)newValue);
            }
        }

        public const string BadgeValueChangedMessage = "MenuItemBadgeValueChanged";
    }
}
