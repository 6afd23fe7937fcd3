/*
 * Gives a toolbar item a bindable corner radius and announces each new radius through
 * MessagingCenter, packed with the current width and height, so subscribers can redraw the icon.
 * Only CornerRadius changes send a message. Width and Height are plain values read at the moment
 * the radius changes, so they should be set before it.
 */
using System;
using DRATETIX.Portable.Helpers;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CircleIconToolbarItem:ToolbarItem
    {
        /// <summary>
        /// Static, so all instances share one width and one height, and the value last set on any
        /// item is the one that gets sent.
        /// </summary>
        static int width;
        static int height;

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public int Width
        {
            get { return width; }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                height = value;
            }
        }

        public static BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(int), typeof(CircleIconToolbarItem), 0, BindingMode.TwoWay,
            propertyChanged: CornerRadiusPropertyChanged);
        private static void CornerRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var item = (CircleIconToolbarItem)bindable;
                // The order is radius, width, height, and receivers read it by index. For example,
                // radius 20 with width 40 and height 40 sends {20, 40, 40}.
                int[] array = { (int)newValue, width, height };
                MessagingCenter.Send(item, CornerRadiusValueChangedMessage, array);
            }
            catch(Exception ex)
            {
                // A failure is logged under this method's name and not rethrown, so the property
                // change still stands.
                LogWriter.WriteLog(LogType.Error, "CornerRadiusPropertyChanged", ex.Message);
            }
        }
        public const string CornerRadiusValueChangedMessage = "MenuItemCircleIconValueChanged";
        public const string IconChangedMessage = "MenuItemIconChanged";
    }
}
