/*
 * WebView with a bindable Uri string, default null. It is only stored and is never applied to the
 * inherited Source here.
 */
using System;
using Xamarin.Forms;

namespace DRATETIX.Portable.CustomControls
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), null, BindingMode.OneWay);
        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

    }
}
