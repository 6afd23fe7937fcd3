using System;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V4.OS;
using Android.Util;
using DRATETIX.Portable.Droid.Implementations.FingerPrintAuth;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.FingerPrintInfo))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class FingerPrintInfo : IFingerPrintInfo
    {
        bool isVerified;
        public bool IsVerified
        {
            get
            {
                return isVerified;
            }
            set
            {
                isVerified = value;
                if (OnFingerPrintStatus != null)
                {
                    OnFingerPrintStatus(isVerified, errorMessage);
                }
            }
        }

        string errorMessage;

        public string ErrorMessage { get => errorMessage; set => errorMessage = value; }

        public event FingerVerificationStatus OnFingerPrintStatus;
        public event ShowPinPage OnPinPage;

        public bool CheckHardwareExists()
        {
            try
            {
                FingerprintManagerCompat fingerManagerCompat = FingerprintManagerCompat.From(Application.Context);
                if (fingerManagerCompat.IsHardwareDetected && fingerManagerCompat.HasEnrolledFingerprints)
                {
                    return true;
                }
            }
            catch (Exception ex) {
#if DEBUG
                Log.Debug("FingerPrintInfo: CheckHardwareExists: ", ex.ToString());
#endif
            }
            return false;
        }
        public void VerifyFingerPrint()
        {
            try
            {
                FingerprintManagerCompat fingerManagerCompat = FingerprintManagerCompat.From(Application.Context);
                CryptoObjectHelper cryptoObjHelper = new CryptoObjectHelper();
                CancellationSignal cancellationSignal = new CancellationSignal();
                FingerprintManagerCompat.AuthenticationCallback callback = new DRATETIXAuthCallback(this);
                fingerManagerCompat.Authenticate(cryptoObjHelper.BuildCryptoObject(), 0, cancellationSignal, callback, null);
            }
            catch (Exception ex)
            {
#if DEBUG
                Log.Debug("FingerPrintInfo: VerifyFingerPrint: ", ex.ToString());
#endif
            }
        }
    }
}
