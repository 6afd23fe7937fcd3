// Stands in for the Android support libraries (Xamarin.Android.Support v4, v7 AppCompat/CardView, Design): action modes, notifications built with NotificationCompat, the FileProvider, and fingerprint answered from AndroidHost.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
    }

    // The app's provider shares the files under its files folder (xml/file_paths: files-path "files", path "."), as content URIs.
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var root = context.FilesDir.AbsolutePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            if (!file.AbsolutePath.StartsWith(root, StringComparison.Ordinal))
            {
                throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
            }
            return Android.Net.Uri.Parse("content://" + authority + "/files/" + file.AbsolutePath.Substring(root.Length).Replace(System.IO.Path.DirectorySeparatorChar, '/'));
        }
    }
}

namespace Android.Support.V4.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.App
{
    public class FragmentManager : Java.Lang.Object
    {
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Action : Java.Lang.Object
        {
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            string title, text;
            Style style;
            PendingIntent contentIntent;

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
            }

            public Builder AddAction(Action action) => this;

            public Notification Build() => new Notification
            {
                ContentTitle = title,
                ContentText = text,
                BigText = (style as BigTextStyle)?.Text,
                ContentIntent = contentIntent
            };

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                contentIntent = intent;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetDefaults(int defaults) => this;

            public Builder SetOngoing(bool ongoing) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }
        }
    }
}

namespace Android.Support.V4.Hardware.Fingerprint
{
    using Android.Support.V4.OS;

    // The sensor is AndroidHost.FingerprintHardware; a touch gives AndroidHost.FingerprintMatches.
    public sealed class FingerprintManagerCompat : Java.Lang.Object
    {
        FingerprintManagerCompat()
        {
        }

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        public bool IsHardwareDetected => AndroidHost.FingerprintHardware;

        public bool HasEnrolledFingerprints => AndroidHost.FingerprintHardware;

        public void Authenticate(CryptoObject crypto, int flags, CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            var matches = AndroidHost.FingerprintMatches;
            if (!AndroidHost.FingerprintHardware)
            {
                MainThread.Post(() => callback.OnAuthenticationError(12, "Fingerprint hardware not available."));
            }
            else if (matches == true)
            {
                MainThread.Post(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto)));
            }
            else if (matches == false)
            {
                MainThread.Post(() => callback.OnAuthenticationFailed());
            }
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher)
            {
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errMsgId, string errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}

namespace Android.Support.V7.View
{
    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract void Finish();

        public interface ICallback
        {
        }
    }
}

namespace Android.Support.V7.App
{
    using ActionMode = Android.Support.V7.View.ActionMode;

    public class AppCompatActivity : Activity
    {
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
        }

        public virtual ActionMode StartSupportActionMode(ActionMode.ICallback callback) => new Mode(this);

        public virtual void OnSupportActionModeFinished(ActionMode mode)
        {
        }

        sealed class Mode : ActionMode
        {
            readonly AppCompatActivity activity;
            bool finished;

            internal Mode(AppCompatActivity activity)
            {
                this.activity = activity;
            }

            public override void Finish()
            {
                if (!finished)
                {
                    finished = true;
                    activity.OnSupportActionModeFinished(this);
                }
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : global::Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class CardView : global::Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public float CardElevation { get; set; }
        public float Radius { get; set; }
        public bool UseCompatPadding { get; set; }

        public void SetCardBackgroundColor(int color)
        {
        }

        public void SetContentPadding(int left, int top, int right, int bottom)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
            EditText = new global::Android.Widget.EditText(context);
        }

        public global::Android.Widget.EditText EditText { get; }
        public string Error { get; set; }
        public bool ErrorEnabled { get; set; }
        public string Hint { get; set; }
    }
}
