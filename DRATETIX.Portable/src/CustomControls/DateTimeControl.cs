/*
 * Popup page that lets the user pick a date and a time and keeps their sum in the bindable Value.
 * The constructor builds both pickers from an optional date string, wires their change handlers
 * and then sets Value to the starting moment. After that, each picker change recomputes Value as
 * the picker date plus the picker time. OK hands off to whichever visitor view model was supplied
 * and closes the popup; the back button restores the starting moment instead.
 */
using DRATETIX.Portable.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class DateTimeControl : PopupPage
    {
        public Xamarin.Forms.DatePicker _date;
        public Xamarin.Forms.TimePicker _time;
        /// <summary>
        /// Starting moment: today at 00:00, or the parsed input. The back button puts Value back to
        /// it.
        /// </summary>
        DateTime userDateTime;
        /// <summary>
        /// Only one of these two models is used: OK calls this one when present, otherwise the
        /// multiple-edit model.
        /// </summary>
        private readonly ManageVisitorModel manageVisitorModel;
        private readonly VisitorMultipleEditViewModel visitorMultipleEditViewModel;

        /// <summary>
        /// dateTime is read with DateTime.Parse under the current culture and throws
        /// FormatException if it cannot be parsed. IsEnabled applies to the date picker only.
        /// </summary>
        public DateTimeControl(string dateTime = null, ManageVisitorModel _manageVisitorModel = null, bool IsEnabled = true, bool IsPastVisitor = false, VisitorMultipleEditViewModel _VisitorMultipleEditViewModel = null)
        {
            manageVisitorModel = _manageVisitorModel;
            visitorMultipleEditViewModel = _VisitorMultipleEditViewModel;
            this.Opacity = 0.8;
            userDateTime = DateTime.Today;
            if (!string.IsNullOrEmpty(dateTime))
            {
                userDateTime = DateTime.Parse(dateTime);
                // A parsed value equal to DateTime.MinValue is replaced by the current time.
                if (userDateTime == DateTime.MinValue)
                {
                    userDateTime = DateTime.Now;
                }

            }
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Padding = 30,
                Spacing = 10,
            };

            var lblDate = new Label
            {
                Text = "Select Date:",
                FontSize = 20,

            };

            var lblTime = new Label
            {
                Text = "Select Time:",
                FontSize = 20,

            };

            CustomButton btn = new CustomButton
            {
                Text = "OK",
                BackgroundColor = Color.FromHex("#ce0000"),
                TextColor = Color.White,
                HeightRequest = 50,
                WidthRequest = 50
            };
            btn.Clicked += Btn_Clicked;

            Padding = 2;
            _date = new Xamarin.Forms.DatePicker { Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern };
            if (!string.IsNullOrEmpty(dateTime))
            {
                _date.Date = userDateTime.Date;
            }
            else
            {
                _date.Date = DateTime.Today;
            }
            // The earliest selectable date is today, so a past starting date cannot be picked
            // again.
            _date.MinimumDate = DateTime.Today;
            _date.WidthRequest = -34;

            _time = new Xamarin.Forms.TimePicker { Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern };
            if (!string.IsNullOrEmpty(dateTime))
            {
                // Hours, minutes and seconds are kept; milliseconds are dropped.
                _time.Time = new TimeSpan(userDateTime.Hour, userDateTime.Minute, userDateTime.Second);
            }
            else
            {
                // With no input the time defaults to ten minutes ahead, so 14:55:30 gives
                // 15:05:30. Near midnight the hour wraps: 23:55 becomes 00:05 while the date stays
                // today.
                var dateTimeNow = DateTime.Now;
                var dateTimeProposed = dateTimeNow.AddMinutes(10);
                _time.Time = new TimeSpan(dateTimeProposed.Hour, dateTimeProposed.Minute, dateTimeProposed.Second);
            }

            _date.IsEnabled = IsEnabled;
            _time.WidthRequest = -2;


            stackLayout.Children.Add(lblDate);
            stackLayout.Children.Add(_date);
            stackLayout.Children.Add(lblTime);
            stackLayout.Children.Add(_time);
            stackLayout.Children.Add(btn);

            // Handlers are attached only after both pickers exist, since each handler reads both
            // pickers.
            _date.PropertyChanged += DateOnPropertyChanged;
            _time.PropertyChanged += TimeOnPropertyChanged;
            // Assigning a picker its current value raises no PropertyChanged, so these lines leave
            // Value unchanged. Value is then set to userDateTime, which with no input is today at
            // 00:00 even though the time picker shows ten minutes ahead.
            _date.Date = _date.Date;
            _time.Time = _time.Time;

            this.Value = userDateTime;
            Content = stackLayout;
            Padding = new Thickness(10, 10, 10, 10);
        }

        /// <summary>
        /// Async void handler, so exceptions from SetDateTime or PopAsync reach no caller. The
        /// popup is popped only after the view model call returns.
        /// </summary>
        private async void Btn_Clicked(object sender, EventArgs e)
        {
            if (manageVisitorModel != null)
            {
                manageVisitorModel.SetDateTime();
            }
            else
            {
                visitorMultipleEditViewModel.SetDateTime();
            }
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// The name filter is needed because PropertyChanged fires for every picker property. For
        /// example, date 5 March plus time 09:30 gives Value 5 March 09:30.
        /// </summary>
        private void TimeOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Time")
            {
                this.Value = _date.Date.Add(_time.Time);
            }
        }

        /// <summary>
        /// Same sum as the time handler, so the order in which the two pickers change does not
        /// matter.
        /// </summary>
        private void DateOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Date")
            {
                this.Value = _date.Date.Add(_time.Time);
            }
        }

        public static void OnValueChanging(BindableObject bindable, DateTime oldValue, DateTime newValue)
        {
            var control = (DateTimeControl)bindable;
            control._date.Date.Add(control._time.Time);
        }

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Registered one-way with default DateTime.MinValue. The callback passed here runs after
        /// each change of Value.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create<DateTimeControl, DateTime>(p => p.Value, default(DateTime), BindingMode.OneWay, null, null, (bindable, oldValue, newValue) =>
            {
                OnValueChanging(bindable, oldValue, newValue);
            }
        );

        /// <summary>
        /// Resets Value before the base handling, so a back press discards picker changes and calls
        /// no view model.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.Value = userDateTime;
            return base.OnBackButtonPressed();
        }
    }
}
