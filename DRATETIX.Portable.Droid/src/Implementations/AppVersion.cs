using System;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.AppVersion))]
namespace DRATETIX.Portable.Droid.Implementations
{
    /// <summary>
    /// Compares dotted version names part by part, a missing part counting as 0 ("1.0" equals "1.0.0").
    /// </summary>
    public class AppVersion : IAppVersion
    {
        /// <summary>
        /// True when the latest version on the server is newer than the installed one.
        /// </summary>
        public bool GetAppVersion(string AppLatestVersion, string AppVersion)
        {
            if (string.IsNullOrWhiteSpace(AppLatestVersion) || string.IsNullOrWhiteSpace(AppVersion))
            {
                return false;
            }
            return Compare(AppLatestVersion, AppVersion) > 0;
        }

        /// <summary>
        /// True when the installed version differs from the one stored at the last initialisation.
        /// </summary>
        public bool CompareVersion(string AppLatestVersion, string AppVersion)
        {
            if (string.IsNullOrWhiteSpace(AppLatestVersion) || string.IsNullOrWhiteSpace(AppVersion))
            {
                return !string.Equals(AppLatestVersion, AppVersion);
            }
            return Compare(AppLatestVersion, AppVersion) != 0;
        }

        private static int Compare(string first, string second)
        {
            string[] firstParts = first.Trim().Split('.');
            string[] secondParts = second.Trim().Split('.');
            for (int i = 0; i < Math.Max(firstParts.Length, secondParts.Length); i++)
            {
                int firstPart = i < firstParts.Length ? Convert.ToInt32(firstParts[i]) : 0;
                int secondPart = i < secondParts.Length ? Convert.ToInt32(secondParts[i]) : 0;
                if (firstPart != secondPart)
                {
                    return firstPart.CompareTo(secondPart);
                }
            }
            return 0;
        }
    }
}
