// Stands in for Rg.Plugins.Popup 1.0.x: PopupPage and the static PopupNavigation, which keeps a real stack of popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly object gate = new object();
        static readonly List<PopupPage> stack = new List<PopupPage>();

        // The popups shown, bottom first; the last is on top.
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (gate) { return stack.ToArray(); } }
        }

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (gate)
            {
                stack.Add(page);
            }
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (gate)
            {
                if (stack.Count == 0)
                {
                    return Task.FromException(new InvalidOperationException("No page in the popup stack."));
                }
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public static Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (gate)
            {
                if (stack.Count == 0)
                {
                    return Task.FromException(new InvalidOperationException("No page in the popup stack."));
                }
                pages = stack.AsEnumerable().Reverse().ToList();
                stack.Clear();
            }
            foreach (var page in pages)
            {
                page.SendDisappearing();
            }
            return Task.CompletedTask;
        }
    }
}
