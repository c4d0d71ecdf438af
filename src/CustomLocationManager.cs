/*
 * Wraps the Android location service as a listener that raises one LocationChanged event carrying
 * LocationInfo values. The constructor registers it for GPS updates and then network updates at
 * once. The same registration is undone by StopListener and by Dispose, after which the manager
 * reference is null and every member returns early or yields null. The last-known query tries GPS
 * first and falls back to the network provider unless the configuration restricts it to GPS.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Widget;
using Java.Lang;

namespace DeliveryMobile
{
    public class CustomLocationManager : Java.Lang.Object, ILocationListener
    {
        /// <summary>
        /// True only after both provider registrations in StartListener succeed.
        /// </summary>
        private bool isListener;
        public bool IsListener => isListener;

        /// <summary>
        /// Minimum movement in metres before an update is delivered: 1 for GPS, 10 for the network
        /// provider.
        /// </summary>
        public const int GpsDistanceChange = 1;
        public const int NetworkDistanceChange = 10;

        public delegate void EventOnLocationChanged(LocationInfo location);
        public event EventOnLocationChanged LocationChanged;

        private readonly Context context;
        /// <summary>
        /// Read once at construction; it only limits the last-known fallback, while network updates
        /// are still requested.
        /// </summary>
        private readonly bool locationOnlyGpsProvider;
        private LocationManager locationManager;

        public CustomLocationManager(Context context)
        {
            this.context = context;
            locationOnlyGpsProvider = AppConfig.External.LocationOnlyGpsProvider;
            locationManager = (LocationManager)context.GetSystemService(Context.LocationService);

            StartListener();
        }

        public void StartListener()
        {
            if (locationManager == null)
            {
                return;
            }

            // Both providers are polled at most every 10000 ms. If GPS registration throws, for
            // example without location permission, the network provider is not tried and
            // IsListener stays false.
            try
            {
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 10000, GpsDistanceChange, this);
            }
            catch
            {
                return;
            }

            try
            {
                locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 10000, NetworkDistanceChange, this);
            }
            catch
            {
                return;
            }

            isListener = true;
        }

        public void StopListener()
        {
            if (locationManager == null)
            {
                return;
            }

            locationManager.RemoveUpdates(this);
            isListener = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (locationManager != null)
            {
                StopListener();
                // The manager is disposed and nulled so later calls to StartListener, StopListener
                // or the properties become no-ops.
                locationManager.Dispose();
                locationManager = null;
            }

            base.Dispose(disposing);
        }

        public LocationInfo GetLastKnownLocation
        {
            get
            {
                if (locationManager == null)
                {
                    return null;
                }

                LocationInfo locationInfo;
                try
                {
                    // Any exception, including a missing provider, counts as no GPS fix; a null
                    // fix also converts to null through GetLocationInfo.
                    locationInfo = locationManager.GetLastKnownLocation(LocationManager.GpsProvider).GetLocationInfo();
                }
                catch
                {
                    locationInfo = null;
                }
                
                if (locationInfo == null && !locationOnlyGpsProvider)
                {
                    try
                    {
                        locationInfo = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider).GetLocationInfo();
                    }
                    catch
                    {
                        locationInfo = null;
                    }
                }

                return locationInfo;
            }
        }

        public bool IsAvailable
        {
            get
            {
                // Requires the GPS provider to be enabled and fine location permission to be
                // granted; the network provider is not considered.
                return locationManager != null && locationManager.IsProviderEnabled(LocationManager.GpsProvider) &&
                       ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;
            }
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            LocationChanged?.Invoke(location.GetLocationInfo());
        }

        public void OnProviderEnabled(string provider)
        {
            // Enabling or disabling any provider republishes the last known location, which may be
            // null.
            LocationChanged?.Invoke(GetLastKnownLocation);
        }

        public void OnProviderDisabled(string provider)
        {
            LocationChanged?.Invoke(GetLastKnownLocation);
        }

        public void OnStatusChanged(string provider, Android.Locations.Availability status, Bundle extras)
        {
        }
    }
}
