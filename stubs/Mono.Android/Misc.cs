// Stand-in of the Android host: Android.OS, Android.Graphics(.Drawables), Android.Text, Android.Util and
// Android.Locations. Colours, sizes and images are kept as values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at P (28) here, whereas Mono.Android reports the API level of the device it
            /// runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IBinder : IJavaObject { }

    /// <summary>Extras: string, int, bool, double and nested intents, read back by type.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) PutAll(b); }

        internal void Put(string key, object value) { map[key] = value; }
        internal object Raw(string key) => map.TryGetValue(key, out var v) ? v : null;
        public bool IsEmpty => map.Count == 0;
        public ICollection<string> KeySet() => map.Keys.ToList();
        public Java.Lang.Object Get(string key) => Java.Lang.Object.Wrap(Raw(key));
        public void PutAll(Bundle bundle) { foreach (var kv in bundle.map) map[kv.Key] = kv.Value; }
        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public string GetString(string key) => Raw(key) as string;
        public int GetInt(string key, int defaultValue = 0) => Raw(key) is int i ? i : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Raw(key) is bool b ? b : defaultValue;
        public double GetDouble(string key, double defaultValue = 0) => Raw(key) is double d ? d : defaultValue;
        public override string ToString() => "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }
}

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        /// <summary>"#RRGGBB" or "#AARRGGBB" (as Android's Color.parseColor).</summary>
        public static Color ParseColor(string colorString)
        {
            // Unlike Android, the '#' is optional here and colour names such as "red" are not
            // looked up, so "FF0000" is read as hex instead of throwing.
            var hex = colorString?.Trim().TrimStart('#') ?? "";
            if (hex.Length != 6 && hex.Length != 8) throw new ArgumentException("Unknown color: " + colorString);
            uint v = Convert.ToUInt32(hex, 16);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | v : v)));
        }
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Point : Java.Lang.Object
    {
        public Point(int x, int y) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5 }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class ColorMatrix : Java.Lang.Object
    {
        public void SetSaturation(float sat) { }
    }

    public class ColorMatrixColorFilter : ColorFilter
    {
        public ColorMatrixColorFilter(ColorMatrix matrix) { }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface() { }
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    /// <summary>An image kept as its size read from the PNG/GIF/JPEG header, or as pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, int[] pixels = null) { Width = width; Height = height; Pixels = pixels; }
        public int Width { get; }
        public int Height { get; }
        internal int[] Pixels { get; }
        public void Recycle() { }
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, new int[width * height]);
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, (int[])Pixels?.Clone());
        /// <summary>
        /// Bitmaps decoded from a file or byte array carry no pixels, so this gives 0 for them. A
        /// point out of range fails with IndexOutOfRangeException rather than Android's
        /// IllegalArgumentException.
        /// </summary>
        public int GetPixel(int x, int y) => Pixels?[y * Width + x] ?? 0;
        /// <summary>
        /// There is no mutability check: Android throws IllegalStateException on an immutable
        /// bitmap, while here a write to a bitmap without pixels is just dropped.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (Pixels != null) Pixels[y * Width + x] = color.ToArgb(); }
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int r = 0; r < height; r++) Array.Copy(pixels, offset + r * stride, Pixels, (y + r) * Width + x, width);
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static Config Argb8888 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => System.IO.File.Exists(pathName) ? DecodeByteArray(System.IO.File.ReadAllBytes(pathName), 0, -1) : null;

        /// <summary>
        /// Only a PNG, GIF or JPEG header is read, for the size. No pixels are decoded, and other
        /// formats such as WebP or BMP give null, unlike Android's decoder.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null) return null;
            var d = data.Skip(offset).Take(length < 0 ? data.Length : length).ToArray();
            int Be16(int i) => (d[i] << 8) | d[i + 1];
            int Be32(int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P') return new Bitmap(Be32(16), Be32(20));
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I') return new Bitmap(d[6] | (d[7] << 8), d[8] | (d[9] << 8));
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    int marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) return new Bitmap(Be16(i + 7), Be16(i + 5));
                    i += 2 + Be16(i + 2);
                }
            return null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }

    public class PaintDrawable : ColorDrawable
    {
        public PaintDrawable(Color color) : base(color) { }
        public void SetCornerRadii(float[] radii) { }
        public void SetCornerRadius(float radius) { }
    }

    /// <summary>A drawable (or colour) resource.</summary>
    internal sealed class ResourceDrawable : Drawable { }
}

namespace Android.Text
{
    public interface IInputFilter : IJavaObject { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs { }

    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject { }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed defaults for a 1080 by 1920 screen, not the device's real metrics.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0 }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public virtual double Latitude { get; set; }
        public virtual double Longitude { get; set; }

        /// <summary>Metres between the two points (haversine on a sphere of the Earth's mean radius).</summary>
        public float DistanceTo(Location dest)
        {
            // Android measures on the WGS84 ellipsoid, so its distanceTo can differ slightly from
            // this.
            double R = 6371008.8, f1 = Latitude * Math.PI / 180, f2 = dest.Latitude * Math.PI / 180;
            double df = f2 - f1, dl = (dest.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(df / 2) * Math.Sin(df / 2) + Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            return (float)(R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }

    /// <summary>Answers from AndroidHost.Location: providers are enabled while a location is set; listeners get
    /// the location when they register and whenever the device sets a new one.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        internal static readonly LocationManager Instance = new LocationManager();
        private readonly List<(string Provider, ILocationListener Listener)> listeners = new List<(string, ILocationListener)>();
        private LocationManager() { }

        public Location GetLastKnownLocation(string provider)
            => AndroidHost.Location is var (lat, lon) ? new Location(provider) { Latitude = lat, Longitude = lon } : null;
        public bool IsProviderEnabled(string provider) => AndroidHost.Location != null;

        /// <summary>
        /// minTime and minDistance are ignored, and a location that is already set is posted to the
        /// listener at once.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners) listeners.Add((provider, listener));
            var location = GetLastKnownLocation(provider);
            if (location != null) AndroidHost.Post(() => listener.OnLocationChanged(location));
        }

        public void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.RemoveAll(l => l.Listener == listener); }

        internal void LocationSet()
        {
            (string Provider, ILocationListener Listener)[] all;
            lock (listeners) all = listeners.ToArray();
            foreach (var (provider, listener) in all)
            {
                var location = GetLastKnownLocation(provider);
                if (location != null) AndroidHost.Post(() => listener.OnLocationChanged(location));
            }
        }

        internal void Clear() { lock (listeners) listeners.Clear(); }
    }
}
