/*
 * Computes the distance in meters between a user's point and a community's point with Android's
 * Location.DistanceBetween and returns it as a double, as the Xamarin.Forms dependency for
 * ICommunityLocation.
 */
using System;
using System.Linq;
using Android.Locations;
using DRATETIX.Portable.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(DRATETIX.Portable.Droid.Implementations.CommunityLocation))]
namespace DRATETIX.Portable.Droid.Implementations
{
    public class CommunityLocation : ICommunityLocation
    {
        public double GetCommunityCurrentLocaton(double userLat, double userLong, double commLat, double commLong)
        {
            // With a one-element array, DistanceBetween fills only results[0] with the distance in
            // meters; a longer array would also receive bearings.
            float[] results = new float[1];
            Android.Locations.Location.DistanceBetween(userLat, userLong, commLat, commLong, results);
            results = results.OrderByDescending(x => x).ToArray();

            double distance = Convert.ToDouble(results[0]);
            return distance;
        }
    }
}
