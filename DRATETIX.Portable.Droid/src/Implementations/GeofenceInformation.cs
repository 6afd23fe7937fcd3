/*
 * Android location source that the Forms code reaches through ILocation. The constructor builds
 * one high-accuracy request and, when Play Services is present, a fused provider client.
 * StartLocationUpdate registers this object as the provider's callback, and StopLocationUpdate
 * removes it. Fixes arrive in OnLocationResult, become GeoFenceLocation values and go out through
 * OnLocationChange. isRequestingLocationUpdates is the state shared by start and stop, so repeated
 * calls of either do nothing after the first.
 */
using System;
using System.Linq;
using DRATETIX.Portable.CustomControls;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Locations;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.GeofenceInformation))]
namespace DRATETIX.Portable.Droid.Implementations
{
    /// <summary>
    /// Wraps the fused location provider and raises OnLocationChange with the first fix of each
    /// batch.
    /// </summary>
    public class GeofenceInformation : LocationCallback, ILocation
    {
        /// <summary>
        /// Holds the fix most recently passed to subscribers; it is written only in
        /// OnLocationResult and read nowhere else here.
        /// </summary>
        private Android.Locations.Location lastLocation;

        private LocationRequest mLocationRequest;
        private FusedLocationProviderClient fusedLocationProviderClient;
        /// <summary>
        /// True from a start until the next stop; both private methods test it before calling the
        /// client.
        /// </summary>
        private bool isRequestingLocationUpdates;
        /// <summary>
        /// Milliseconds: updates about every 3 s and never faster than every 2 s, even when other
        /// requests ask for more.
        /// </summary>
        private const int SET_INTERVAL = 3000;
        private const int FASTEST_INTERVAL = 2000;

        /// <summary>
        /// Carries only latitude and longitude, so accuracy, time and speed of the Android fix are
        /// dropped.
        /// </summary>
        public event LocationUpdate OnLocationChange;

        public GeofenceInformation()
        {
            // The request must exist before any start, because startLocationUpdates passes
            // mLocationRequest to the client.
            createLocationRequest();
            // Without Play Services the client stays null and the ?. call in startLocationUpdates
            // requests nothing.
            if (IsGooglePlayServicesInstalled())
            {
                fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(Android.App.Application.Context);
            }
        }

        /// <summary>
        /// With a batch of three fixes only the first reaches subscribers, and the other two are
        /// dropped.
        /// </summary>
        public override void OnLocationResult(LocationResult result)
        {
            if (result.Locations.Any())
            {
                // Only the first location of a batch is passed on.
                lastLocation = result.Locations.First();
                var _location = new GeoFenceLocation();
                _location = new GeoFenceLocation { Latitude = lastLocation.Latitude, Longitude = lastLocation.Longitude };
				// OnLocationChange is raised without a null check, so a handler must be attached
				// before updates start.
				OnLocationChange(_location);
			}
			else
			{
                LogWriter.WriteLog(LogType.Error, "OnLocationAvailability", "No locations to work with");
            }
        }

        /// <summary>
        /// Availability changes are only logged; subscribers hear nothing when location becomes
        /// unavailable.
        /// </summary>
        public override void OnLocationAvailability(LocationAvailability locationAvailability)
        {
            LogWriter.WriteLog(LogType.Error, "OnLocationAvailability", string.Format("IsLocationAvailable: {0}", locationAvailability.IsLocationAvailable.ToString()));
        }

        private void startLocationUpdates()
        {
            try
            {
                // The flag keeps this callback from being registered twice; stopping clears it so
                // a later start can request again.
                if (!isRequestingLocationUpdates)
                {
                    fusedLocationProviderClient?.RequestLocationUpdatesAsync(mLocationRequest, this, null);
                    isRequestingLocationUpdates = true;
                }
            }
            catch (Exception ex)
            {
                // If the request throws before the flag is set, the flag stays false, so a later
                // StartLocationUpdate tries again.
                LogWriter.WriteLog(LogType.Error, "Location-OnLocationChanged", "Error occurred in Location Service ", ex, false);
            }
        }
        private void stopLocationUpdates()
        {
            try
            {
                if (isRequestingLocationUpdates)
                {
                    // Removal finishes asynchronously; the flag is cleared at once so a following
                    // start registers anew.
                    fusedLocationProviderClient.RemoveLocationUpdatesAsync(this);
                    isRequestingLocationUpdates = false;
                }
            }
            catch (Exception ex)
            {              
            }
        }

        /// <summary>
        /// Public entry that Forms code calls, delegating to the private start that keeps the
        /// duplicate guard.
        /// </summary>
        public void StartLocationUpdate()
        {            
            try
            {
                startLocationUpdates();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(LogType.Error, "Location", "Error occurred in Location Service ", ex, false);
            }

        }

        /// <summary>
        /// Exceptions are swallowed inside stopLocationUpdates, so this call never throws.
        /// </summary>
        public void StopLocationUpdate()
        {
            stopLocationUpdates();
        }

        private void createLocationRequest()
        {
            // Interval and fastest interval are in milliseconds, matching the constants above.
            mLocationRequest = LocationRequest.Create();
            mLocationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            mLocationRequest.SetInterval(SET_INTERVAL);
            mLocationRequest.SetFastestInterval(FASTEST_INTERVAL);
        }



        private bool IsGooglePlayServicesInstalled()
        {
            // Availability is checked against the current activity, so this depends on an activity
            // being active when the constructor runs.
            int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as Android.Content.Context);
            if (queryResult == ConnectionResult.Success)
            {
                LogWriter.WriteLog(LogType.Error, "IsGooglePlayServicesInstalled", "Google Play Services is installed on this device.");
                return true;
            }
            // Only user-resolvable problems are logged with their text; other failures return
            // false without a log entry.
            if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
            {
                var errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                LogWriter.WriteLog(LogType.Error, "IsGooglePlayServicesInstalled", string.Format("There is a problem with Google Play Services on this device: {0} - {1}", queryResult, errorString));
            }
            return false;
        }
    }
}
