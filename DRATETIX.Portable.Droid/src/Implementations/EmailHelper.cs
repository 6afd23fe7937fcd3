using System;
using Android.App;
using Android.Content;
using Android.Support.V4.Content;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.EmailHelper))]
namespace DRATETIX.Portable.Droid.Implementations
{
    /// <summary>
    /// Opens a mail composer to the help address and opens the user guide in a PDF viewer.
    /// </summary>
    public class EmailHelper : ISendEmail
    {
        /// <summary>
        /// The Android user guide, shipped in Assets/, copied to the app's files folder and shared
        /// through the FileProvider of xml/file_paths.
        /// </summary>
        private const string UserGuideFileName = "GaldarixResident_Android_QuickReferenceUserGuide.pdf";

        public void SendEmail(string userEmail = "")
        {
            try
            {
                Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:" + (string.IsNullOrWhiteSpace(userEmail) ? ContactUSEmail.DRATETIXSupportEmail : userEmail)));
                intent.PutExtra(Intent.ExtraSubject, ContactUSEmail.GaldarixResidentHelp);
                intent.PutExtra(Intent.ExtraText, ContactUSEmail.BodyText);
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "SendEmail", ex.Message, ex);
            }
        }

        public void OpenPdfFile()
        {
            try
            {
                Context context = Application.Context;
                Java.IO.File file = new Java.IO.File(context.FilesDir, UserGuideFileName);
                if (!System.IO.File.Exists(file.AbsolutePath))
                {
                    using (var asset = context.Assets.Open(UserGuideFileName))
                    using (var output = System.IO.File.Create(file.AbsolutePath))
                    {
                        asset.CopyTo(output);
                    }
                }
                Android.Net.Uri uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(uri, "application/pdf");
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "OpenPdfFile", ex.Message, ex);
            }
        }
    }
}
