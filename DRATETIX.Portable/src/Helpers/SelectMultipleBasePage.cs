/*
 * Shows a popup list in which each item has a switch, so the user can pick several items. Items
 * are read by reflection: IsSelected seeds each wrapper's flag, Name drives the search filter, and
 * the row template binds Item.Name and Item.Id, so T needs those properties. Tapping a row or its
 * switch toggles the wrapper, and All and None set every wrapper. OK calls the optional visitor
 * model and then closes the page, while GetSelection returns the items whose wrappers are
 * selected. Pressing back clears every flag before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DRATETIX.Portable.CustomControls;
using DRATETIX.Portable.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DRATETIX.Portable.Helpers
{
    public class SelectMultipleBasePage<T> : PopupPage
    {
        /// <summary>
        /// Holds the wrappers in source order. Filtering replaces only the ListView source, so
        /// choices made while a filter is active stay in this list.
        /// </summary>
        public List<WrappedSelection<T>> WrappedItems = new List<WrappedSelection<T>>();

        SearchBar searchBar;
        ListView mainList;
        public bool ShowSearchPanel = false;
        /// <summary>
        /// Optional; when it is given, OK asks it to update the recurring days before the page
        /// closes.
        /// </summary>
        readonly ManageVisitorModel manageVisitorModel = null;

        public SelectMultipleBasePage(List<T> items, bool ShowSearchPanel = false, ManageVisitorModel _manageVisitorModel = null)
        {
            manageVisitorModel = _manageVisitorModel;
            Opacity = 0.8;
            // Reads item 0, so an empty list throws here. A type without IsSelected also throws,
            // because GetRuntimeProperty returns null.
            var retVal = Convert.ToBoolean(items[0].GetType().GetRuntimeProperty("IsSelected").GetValue(items[0]));
            WrappedItems = items.Select(item => new WrappedSelection<T>
            {
                Item = item,
                IsSelected = Convert.ToBoolean(item.GetType().GetRuntimeProperty("IsSelected").GetValue(item))
            }).ToList();

            mainList = new ListView
            {
                ItemsSource = WrappedItems,
                ItemTemplate = new DataTemplate(typeof(WrappedItemSelectionTemplate)),
            };

            CustomButton btnOk = new CustomButton()
            {
                Text = "OK",
                BackgroundColor = Color.FromHex("#ce0000"),
                HeightRequest = 50,
                WidthRequest = 50,
                TextColor = Color.White
            };
            btnOk.Clicked += Button_Clicked;

            searchBar = new SearchBar
            {
                Placeholder = "Search access permission",
                IsVisible = true,
                WidthRequest = 100,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            searchBar.TextChanged += SearchBar_TextChanged;
            // Clearing SelectedItem raises ItemSelected again with null, and the early return
            // ignores that second call. Clearing it also lets the same row be tapped again to
            // toggle it back.
            mainList.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null)
                    return;

                var item = (WrappedSelection<T>)e.SelectedItem;
                item.IsSelected = !item.IsSelected;
                ((ListView)sender).SelectedItem = null;
            };

            StackLayout mainPageStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Children =
                {
                    new Label
                    {
                        Margin = new Thickness(0, 5, 0, 0), HorizontalTextAlignment = TextAlignment.Center, Text = "Set Recurring Schedule", FontSize = 20,
                        TextColor = Color.FromHex("#4990e2")
                    }  ,
                    new BoxView { HeightRequest = 1, BackgroundColor = Color.FromHex("#d8d8d8") },
                    ShowSearchPanel? searchBar :new SearchBar{IsVisible=false}
                }
            };
            mainPageStackLayout.Children.Add(mainList);
            mainPageStackLayout.Children.Add(btnOk);

            // Device.OnPlatform takes iOS, Android and Windows Phone values, giving a 20-unit top
            // pad on iOS only.
            mainPageStackLayout.Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5);
            mainPageStackLayout.BackgroundColor = Color.White;

            Content = mainPageStackLayout;
            Padding = new Thickness(10, 10, 10, 10);
            ToolbarItems.Add(new ToolbarItem("All", null, SelectAll, ToolbarItemOrder.Secondary));
            ToolbarItems.Add(new ToolbarItem("None", null, SelectNone, ToolbarItemOrder.Secondary));
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = (sender as SearchBar);
            if (mainList.ItemsSource != null)
            {
                mainList.BeginRefresh();
                // This matches the item's Name property. A null Text, which can happen when the bar
                // is cleared, is treated as empty.
                var text = (searchBar.Text ?? string.Empty).ToLower();
                // Filters the full WrappedItems list, not the current view, by case-insensitive
                // substring match on Name. For example, "mo" keeps "Monday" but drops "Tuesday".
                // Empty text matches every item and so restores the list, and a null Name converts
                // to an empty string.
                mainList.ItemsSource = WrappedItems.FindAll(x => Convert.ToString(x.Item.GetType().GetRuntimeProperty("Name").GetValue(x.Item)).ToLower().Contains(text));
                mainList.EndRefresh();
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            manageVisitorModel?.SetSelectedRecurringDays();
            // The staff and vendor form shows this page modally and reads the selection when it
            // appears again; the visitor form shows it as a popup.
            if (Application.Current.MainPage.Navigation.ModalStack.Contains(this))
                await Application.Current.MainPage.Navigation.PopModalAsync();
            else
                await PopupNavigation.PopAsync();
        }
        /// <summary>
        /// Pairs an item with a flag that notifies bindings, and the row switch writes back to it
        /// two-way.
        /// </summary>
        public class WrappedSelection<T1> : INotifyPropertyChanged
        {
            public T1 Item { get; set; }

            bool isSelected;

            /// <summary>
            /// The empty default handler lets the setter raise the event without a null check.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged = (a, e) => { return; };

            public bool IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    // Notifies only on a real change, so pressing All when an item is already
                    // selected raises nothing for it.
                    if (isSelected != value)
                    {
                        isSelected = value;
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                    }
                }
            }
        }

        public class WrappedItemSelectionTemplate : ViewCell
        {
            public WrappedItemSelectionTemplate()
            {
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Item.Name");

                var theSwitch = new Switch();
                theSwitch.SetBinding(Switch.IsToggledProperty, "IsSelected");
                Label lblId = new Label();
                lblId.SetBinding(Label.TextProperty, "Item.Id");
                lblId.IsVisible = false;

                // The label runs from x 5 to Width-55, where the 50-wide switch begins, leaving a
                // 5-unit right margin. On a 300-wide row, the switch covers 245 to 295.
                View = new RelativeLayout
                {
                    Children = {
                        {
                            lblId, Constraint.Constant(5), Constraint.Constant(10), Constraint.RelativeToParent (p => p.Width - 60), Constraint.RelativeToParent (p => p.Height - 10)
                        }, {
                            label, Constraint.Constant(5), Constraint.Constant(5), Constraint.RelativeToParent (p => p.Width - 60), Constraint.RelativeToParent(p => p.Height-10)
                        }, {
                            theSwitch,
                            Constraint.RelativeToParent (p => p.Width - 55),
                            Constraint.Constant (5),
                            Constraint.Constant (50),
                            Constraint.RelativeToParent(p => p.Height - 10)
                        }
                    }
                };
            }
        }

        void SelectAll()
        {
            foreach (WrappedSelection<T> item in WrappedItems)
                item.IsSelected = true;
        }

        void SelectNone()
        {
            foreach (WrappedSelection<T> item in WrappedItems)
                item.IsSelected = false;
        }

        /// <summary>
        /// Returns items in source order, whatever filter is showing.
        /// </summary>
        public List<T> GetSelection()
        {
            return (from item in WrappedItems
                    where item.IsSelected == true
                    select item.Item).ToList();
        }

        /// <summary>
        /// After this, GetSelection is empty, even for items that arrived selected. The items' own
        /// IsSelected values are never changed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            foreach (WrappedSelection<T> item in WrappedItems)
                item.IsSelected = false;

            return base.OnBackButtonPressed();
        }
    }
}
