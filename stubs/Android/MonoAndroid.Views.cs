// Stands in for Mono.Android's UI namespaces (Android.Views, Android.Widget, Android.Graphics, Android.Text): plain objects holding what is set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue, 255);

        public static implicit operator int(Color color) => color.argb;
    }

    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.CreateBitmap(0, 0, Bitmap.Config.Argb8888);

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public bool ClipPath(Path path) => true;

        public void DrawARGB(int a, int r, int g, int b)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void Restore()
        {
        }

        public int Save() => 1;
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }

        public void SetStyle(Style style)
        {
        }

        public Xfermode SetXfermode(Xfermode xfermode) => xfermode;

        public sealed class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }

    public class Path : Java.Lang.Object
    {
        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir)
        {
        }

        public void Close()
        {
        }

        public void Reset()
        {
        }

        public sealed class Direction : Java.Lang.Object
        {
            public static Direction Cw { get; } = new Direction();
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public class Xfermode : Java.Lang.Object
    {
    }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode)
        {
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape s)
        {
        }

        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextVariationPassword = 128
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int after)
        {
            Text = text;
            Start = start;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new ScrollingMovementMethod();
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7
    }

    public enum HideSoftInputFlags
    {
        None = 0
    }

    // No keyboard is shown here, so there is none to hide.
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Views.Animations
{
    public static class AnimationUtils
    {
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        CenterVertical = 16
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public enum OverScrollMode
    {
        Always = 0,
        IfContentScrolls = 1,
        Never = 2
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
        InsideInset = 16777216
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = -2147483648
    }

    public interface IContextMenu
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked { get; set; }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        public static LayoutInflater From(Context context) => new Inflater(context);

        // Builds the views of the app's layout (Resources/layout beside the app, named by the app's Resource.Layout id), with the ids of its Resource.Id; with a root the views are added to it and the root is returned. A layout not found is an empty frame.
        public abstract View Inflate(int resource, ViewGroup root);

        sealed class Inflater : LayoutInflater
        {
            static readonly System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
            readonly Context context;

            internal Inflater(Context context)
            {
                this.context = context;
            }

            public override View Inflate(int resource, ViewGroup root)
            {
                var name = Ids("Layout").FirstOrDefault(f => f.Value == resource).Key;
                var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout");
                var file = name == null || !System.IO.Directory.Exists(dir) ? null
                    : System.IO.Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                var view = file == null ? new Android.Widget.FrameLayout(context) : Create(System.Xml.Linq.XDocument.Load(file).Root, Ids("Id"));
                if (root == null)
                {
                    return view;
                }
                root.AddView(view);
                return root;
            }

            View Create(System.Xml.Linq.XElement element, Dictionary<string, int> ids)
            {
                string tag = element.Name.LocalName;
                var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract
                    && (string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) || t.FullName == "Android.Widget." + tag || t.FullName == "Android.Views." + tag));
                var view = (View)Activator.CreateInstance(type ?? typeof(Android.Widget.FrameLayout), context);
                string id = ((string)element.Attribute(android + "id"))?.Split('/').Last();
                if (id != null && ids.TryGetValue(id, out int value))
                {
                    view.Id = value;
                }
                foreach (var child in element.Elements())
                {
                    ((ViewGroup)view).AddView(Create(child, ids));
                }
                return view;
            }

            // The app's generated ids of one kind (Layout, Id), by name.
            static Dictionary<string, int> Ids(string kind) => Android.App.Activities.AppTypes()
                .Where(t => t.Name == "Resource" && t.Assembly != typeof(View).Assembly)
                .Select(t => t.GetNestedType(kind))
                .Where(t => t != null)
                .SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                .Where(f => f.FieldType == typeof(int))
                .GroupBy(f => f.Name)
                .ToDictionary(g => g.Key, g => (int)g.First().GetValue(null));
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public Drawable Background { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        // No view takes the focus here: the user's typing reaches the app as whole texts.
        public bool IsFocused => false;
        public bool VerticalScrollBarEnabled { get; set; }
        public int MeasuredHeight { get; private set; }
        public int MeasuredWidth { get; private set; }
        public OverScrollMode OverScrollMode { get; set; }
        public IViewParent Parent { get; internal set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public ViewStates Visibility { get; set; }

        // The one window's token.
        public Android.OS.IBinder WindowToken => WindowBinder.Instance;

        public event EventHandler Click;

        sealed class WindowBinder : Java.Lang.Object, Android.OS.IBinder
        {
            internal static readonly WindowBinder Instance = new WindowBinder();
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public virtual void Draw(Android.Graphics.Canvas canvas)
        {
        }

        // This view or the first of its descendants with the id.
        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        // A tap: runs the click handlers.
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        protected void InitializeScrollbars(Android.Content.Res.TypedArray a)
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnCreateContextMenu(IContextMenu menu)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public void SetOnLongClickListener(IOnLongClickListener l)
        {
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
            OnViewAdded(child);
        }

        public void RemoveAllViews() => children.Clear();

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        // A layout pass, as Android runs one after the view tree changes.
        internal void LayoutPass() => OnLayout(true, 0, 0, MeasuredWidth, MeasuredHeight);

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }
    }

    public abstract class Window : Java.Lang.Object
    {
        public abstract View DecorView { get; }

        public abstract void AddFlags(WindowManagerFlags flags);

        public abstract void ClearFlags(WindowManagerFlags flags);

        public abstract void SetStatusBarColor(Color color);
    }

    internal sealed class PhoneWindow : Window
    {
        readonly View decor = new Android.Widget.FrameLayout(Android.App.Application.Context);

        public override View DecorView => decor;

        public override void AddFlags(WindowManagerFlags flags)
        {
        }

        public override void ClearFlags(WindowManagerFlags flags)
        {
        }

        public override void SetStatusBarColor(Color color)
        {
        }
    }
}

namespace Android.Widget
{
    using Android.Views;
    using Android.Views.InputMethods;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    // A toast is printed and recorded (AndroidHost.Toasts).
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Android.App.AndroidHost.Toasted(text);
    }

    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public GravityFlags Gravity { get; set; }
        public ImeAction ImeOptions { get; set; }
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Graphics.PaintFlags PaintFlags { get; set; }
        public Android.Content.Res.ColorStateList TextColors { get; } = new Android.Content.Res.ColorStateList();

        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                // Setting the text replaces all of it, from the start.
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, text.Length));
            }
        }

        public void SetAllCaps(bool allCaps)
        {
        }

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
        }

        public void SetMaxLines(int maxLines)
        {
        }

        public void SetTextColor(Android.Content.Res.ColorStateList colors)
        {
        }

        public void SetTextColor(Color color)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public void SetSelection(int index)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageBitmap(Bitmap bm)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    // Keeps the PendingIntent each view sends when tapped.
    public class RemoteViews : Java.Lang.Object
    {
        internal readonly Dictionary<int, Android.App.PendingIntent> Clicks = new Dictionary<int, Android.App.PendingIntent>();

        public RemoteViews(string packageName, int layoutId)
        {
        }

        public void SetOnClickPendingIntent(int viewId, Android.App.PendingIntent pendingIntent)
        {
            Clicks[viewId] = pendingIntent;
        }
    }
}
