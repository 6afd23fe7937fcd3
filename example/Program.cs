// The host's part of the start: Android launches the app's launcher activity (SplashScreen),
// which starts MainActivity; this prints the page the app then shows.
using System;
using System.Linq;
using Android.App;
using DRATETIX.Portable.Droid;
using Xamarin.Forms;

class Program
{
    static int Main()
    {
        AndroidHost.Launch<SplashScreen>();
        AndroidHost.WaitIdle();
        var page = AndroidHost.Run(() =>
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            return (main as NavigationPage)?.CurrentPage ?? main;
        });
        if (page == null)
        {
            Console.WriteLine("The app shows no page.");
            return 1;
        }
        Console.WriteLine($"Page: {page.GetType().Name}, title \"{page.Title}\"");
        return 0;
    }
}
