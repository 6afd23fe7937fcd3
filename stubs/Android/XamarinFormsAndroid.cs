// Stands in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, 3.x/4.x with the support libraries): Forms.Init installs the platform services, the activity shows the app's pages (Appearing/Disappearing, alerts), renderers are registered; only a navigation page's renderer runs (its toolbar, layout passes).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        static readonly object alertSubscriber = new object();

        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.AndroidSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) => ShowAlert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alertSubscriber, Page.ActionSheetSignalName, (page, args) => ShowActionSheet(args));
        }

        // No screen: an alert is printed and recorded with the dialogs', and a two-button alert takes the dialogs' confirm answer.
        static async void ShowAlert(AlertArguments args)
        {
            bool answer = false;
            if (args.Accept == null)
            {
                await UserDialogs.Instance.AlertAsync(args.Message, args.Title, args.Cancel);
            }
            else
            {
                answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Title = args.Title, Message = args.Message, OkText = args.Accept, CancelText = args.Cancel });
            }
            Device.BeginInvokeOnMainThread(() => args.SetResult(answer));
        }

        static void ShowActionSheet(ActionSheetArguments args)
        {
            var choice = global::Android.App.AndroidHost.ActionSheetChoice;
            Console.WriteLine("[action sheet] " + args.Title + ": " + string.Join(" / ", args.Buttons ?? Enumerable.Empty<string>()) + " [" + args.Cancel + "] -> " + choice);
            Device.BeginInvokeOnMainThread(() => args.SetResult(choice));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;
    using AView = global::Android.Views.View;
    using AViewGroup = global::Android.Views.ViewGroup;

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !global::Android.OS.MainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => global::Android.OS.MainThread.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        // The app's code is what is loaded: the head, the shared app and the libraries they use.
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        // Nothing is drawn, so nothing has a native size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? new MemoryStream(await response.Content.ReadAsByteArrayAsync()) : null;
            }
        }

        // The app's files folder, where UriImageSource keeps its image cache.
        public IIsolatedStorageFile GetUserStoreForApplication() => new AndroidIsolatedStorageFile();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void QuitApplication() => global::Android.App.AndroidHost.CurrentActivity?.Finish();

        // Repeats on the main thread until the callback returns false.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                {
                    global::Android.OS.MainThread.Post(Tick, (long)interval.TotalMilliseconds);
                }
            }
            global::Android.OS.MainThread.Post(Tick, (long)interval.TotalMilliseconds);
        }
    }

    internal sealed class AndroidIsolatedStorageFile : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    // Animation frames every 16 ms on the main thread while animations run.
    internal sealed class AndroidTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            global::Android.OS.MainThread.Post(Frame, 16);
        }

        protected override void DisableTimer() => enabled = false;

        void Frame()
        {
            if (enabled)
            {
                SendSignals();
                global::Android.OS.MainThread.Post(Frame, 16);
            }
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;

        internal AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            this.metrics = metrics;
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

        public override double ScalingFactor => metrics.Density;
    }

    // The device styles (Device.Styles) the way Android's platform provides them.
    internal sealed class AndroidSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style Text(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = Text(24),
                [Device.Styles.SubtitleStyleKey] = Text(16),
                [Device.Styles.BodyStyleKey] = Text(14),
                [Device.Styles.CaptionStyleKey] = Text(12),
                [Device.Styles.ListItemTextStyleKey] = Text(16),
                [Device.Styles.ListItemDetailTextStyleKey] = Text(14),
            };
        }
    }

    // What the platform does with the app's pages without drawing them: they are platform-enabled, and the page on screen gets Appearing, the one leaving Disappearing.
    // A navigation page with a registered renderer gets it as the activity's content, with a layout pass whenever its current page changes.
    internal sealed class PageHost
    {
        readonly HashSet<NavigationPage> watched = new HashSet<NavigationPage>();
        readonly AViewGroup content;
        Page main;
        IVisualElementRenderer renderer;

        internal PageHost(Application application, global::Android.App.Activity activity)
        {
            content = (AViewGroup)activity.Window.DecorView;
            main = application.MainPage;
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                {
                    application.MainPage.SendDisappearing();
                }
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    main = application.MainPage;
                    Show(main);
                }
            };
            application.ModalPushing += (s, e) => Top()?.SendDisappearing();
            application.ModalPushed += (s, e) => Show(e.Modal);
            application.ModalPopping += (s, e) => e.Modal.SendDisappearing();
            application.ModalPopped += (s, e) => Top()?.SendAppearing();
        }

        Page Top() => main?.Navigation.ModalStack.LastOrDefault() ?? main;

        internal void Resume() => Show(Top());

        void Show(Page page)
        {
            if (page == null)
            {
                return;
            }
            Enable(page);
            if (page == main && page is NavigationPage shown && renderer?.Element != shown)
            {
                content.RemoveAllViews();
                renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(shown);
                if (renderer != null)
                {
                    renderer.SetElement(shown);
                    content.AddView(renderer.View);
                }
                LayOut();
            }
            if (page is NavigationPage navigation && watched.Add(navigation))
            {
                navigation.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage) && navigation.CurrentPage != null)
                    {
                        navigation.CurrentPage.SendDisappearing();
                    }
                };
                navigation.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage) && navigation.CurrentPage != null)
                    {
                        Enable(navigation.CurrentPage);
                        navigation.CurrentPage.SendAppearing();
                        if (navigation == main)
                        {
                            LayOut();
                        }
                    }
                };
            }
            page.SendAppearing();
        }

        void LayOut() => global::Android.OS.MainThread.Post(() => (renderer?.View as AViewGroup)?.LayoutPass());

        readonly HashSet<TabbedPage> watchedTabs = new HashSet<TabbedPage>();

        void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is TabbedPage tabs && watchedTabs.Add(tabs))
            {
                // Picking a tab shows its page, as the tab bar does.
                tabs.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(TabbedPage.CurrentPage) && tabs.CurrentPage != null)
                    {
                        tabs.CurrentPage.SendDisappearing();
                    }
                };
                tabs.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TabbedPage.CurrentPage) && tabs.CurrentPage != null)
                    {
                        Enable(tabs.CurrentPage);
                        tabs.CurrentPage.SendAppearing();
                    }
                };
            }
            if (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                Enable(container.CurrentPage);
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        Application application;
        PageHost pages;
        bool started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        // Keeps the app and shows its pages; the app starts with the activity (OnStart).
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            pages = new PageHost(application, this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (pages != null)
            {
                global::Android.OS.MainThread.Post(pages.Resume);
            }
        }

        // The back key goes to the app's pages first (a navigation page pops); only when they do not take it does the activity close.
        public override void OnBackPressed()
        {
            if (application?.MainPage == null || !application.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Xamarin.Forms.Color self)
        {
            return new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AViewGroup ViewGroup { get; }
        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
        void SetElement(VisualElement element);
        void SetLabelFor(int? id);
        void UpdateLayout();
    }

    public class VisualElementTracker : Java.Lang.Object
    {
        public VisualElementTracker(IVisualElementRenderer renderer)
        {
        }

        public void UpdateLayout()
        {
        }
    }

    public class VisualElementPackager : Java.Lang.Object
    {
        public VisualElementPackager(IVisualElementRenderer renderer)
        {
        }

        public void Load()
        {
        }
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context.")]
        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        public VisualElementTracker Tracker { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AViewGroup IVisualElementRenderer.ViewGroup => this;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) => new SizeRequest();

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TElement)element;
            Tracker = Tracker ?? new VisualElementTracker(this);
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, Element));
        }

        public void SetLabelFor(int? id)
        {
        }

        public void UpdateLayout() => Tracker?.UpdateLayout();

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        [Obsolete("Use the constructor that takes a Context.")]
        protected ViewRenderer() : base(Forms.Context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => default(TNativeView);

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
    }

    public class FrameRenderer : VisualElementRenderer<Frame>
    {
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
    }

    public class ScrollViewRenderer : global::Android.Widget.FrameLayout
    {
        public ScrollViewRenderer() : base(Forms.Context)
        {
        }

        public VisualElement Element { get; private set; }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    // Its toolbar is the activity's ToolbarResource layout.
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && FormsAppCompatActivity.ToolbarResource != 0)
            {
                RemoveAllViews();
                global::Android.Views.LayoutInflater.From(Context).Inflate(FormsAppCompatActivity.ToolbarResource, this);
            }
        }
    }

    public abstract class ViewRenderer<TView, TControl> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TControl> where TView : View where TControl : global::Android.Views.View
    {
    }
}
