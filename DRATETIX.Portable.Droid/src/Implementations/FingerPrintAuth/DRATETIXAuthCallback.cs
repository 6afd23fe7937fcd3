using Android.Support.V4.Hardware.Fingerprint;

namespace DRATETIX.Portable.Droid.Implementations.FingerPrintAuth
{
    /// <summary>
    /// Hands the outcome of a fingerprint authentication to the FingerPrintInfo that asked for it.
    /// </summary>
    public class DRATETIXAuthCallback : FingerprintManagerCompat.AuthenticationCallback
    {
        readonly FingerPrintInfo fingerPrintInfo;

        public DRATETIXAuthCallback(FingerPrintInfo fingerPrintInfo)
        {
            this.fingerPrintInfo = fingerPrintInfo;
        }

        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            fingerPrintInfo.ErrorMessage = string.Empty;
            fingerPrintInfo.IsVerified = true;
        }

        public override void OnAuthenticationFailed()
        {
            fingerPrintInfo.ErrorMessage = string.Empty;
            fingerPrintInfo.IsVerified = false;
        }

        public override void OnAuthenticationError(int errMsgId, string errString)
        {
            fingerPrintInfo.ErrorMessage = errString;
            fingerPrintInfo.IsVerified = false;
        }
    }
}
