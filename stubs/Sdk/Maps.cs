// Stand-in for Google Play services maps (Android.Gms.Maps, .Model): a map that keeps its camera
// position and calls OnMapReady; nothing is drawn.
// The projection answers the camera's target for any screen point.
using System;
using Android.App;
using Android.Gms.Maps.Model;
using Android.Runtime;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    [Register("com.google.android.gms.maps.MapFragment")]
    public class MapFragment : Fragment
    {
        GoogleMap map;

        /// <summary>The map (created on the first call) is handed to the callback from the UI queue, as on a phone.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            map ??= new GoogleMap();
            AndroidHost.Post(() => callback.OnMapReady(map));
        }
    }

    public sealed class GoogleMap
    {
        public const int MapTypeNormal = 1;

        public int MapType { get; set; } = MapTypeNormal;
        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public CameraPosition CameraPosition { get; private set; } = CameraPosition.InvokeBuilder().Target(new LatLng(0, 0)).Zoom(2).Build();
        public Projection Projection => new Projection(CameraPosition);

        /// <summary>
        /// Neither event is ever raised in this stub, whereas the Maps SDK raises them when the
        /// camera starts moving and when the my-location button is tapped.
        /// </summary>
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;

        public void MoveCamera(CameraUpdate update) => CameraPosition = update.Position;

        public class CameraMoveStartedEventArgs : EventArgs
        {
            public int Reason { get; }
        }

        public class MyLocationButtonClickEventArgs : EventArgs { }

        public static class OnCameraMoveStartedListener
        {
            public const int ReasonGesture = 1;
        }
    }

    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
        public bool ZoomControlsEnabled { get; set; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position) { Position = position; }
        internal CameraPosition Position { get; }
    }

    public sealed class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate(position);
    }

    public sealed class Projection
    {
        readonly CameraPosition camera;
        internal Projection(CameraPosition camera) { this.camera = camera; }

        public LatLng FromScreenLocation(Android.Graphics.Point point) => camera.Target;
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng
    {
        /// <summary>
        /// The Maps SDK clamps latitude to -90..90 and wraps longitude into -180..180, but this
        /// stub keeps both values as given.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class CameraPosition
    {
        public LatLng Target { get; private set; }
        public float Zoom { get; private set; }
        public float Tilt { get; private set; }

        public static Builder InvokeBuilder() => new Builder();

        public sealed class Builder
        {
            readonly CameraPosition position = new CameraPosition();
            public Builder Target(LatLng target) { position.Target = target; return this; }
            public Builder Zoom(float zoom) { position.Zoom = zoom; return this; }
            public Builder Tilt(float tilt) { position.Tilt = tilt; return this; }
            public CameraPosition Build() => new CameraPosition { Target = position.Target, Zoom = position.Zoom, Tilt = position.Tilt };
        }
    }
}
