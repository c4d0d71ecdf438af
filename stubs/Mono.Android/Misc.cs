// Stand-in of the Android host: Android.OS, Android.Graphics(.Drawables), Android.Text, Android.Util and
// Android.Locations. Colours, fonts, sizes and images are kept as values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public const string Manufacturer = "StandIn";
        public const string Model = "StandIn Device";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public const string Release = "9";
        }
    }

    public interface IBinder : IJavaObject { }

    /// <summary>Extras: string, int, long, bool, double, float, string[] and nested intents, read back by type.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) PutAll(b); }

        internal void Put(string key, object value) { map[key] = value; }
        internal object Raw(string key) => map.TryGetValue(key, out var v) ? v : null;
        public bool IsEmpty => map.Count == 0;
        public int Size() => map.Count;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();
        public Java.Lang.Object Get(string key) => Java.Lang.Object.Wrap(Raw(key));
        public void PutAll(Bundle bundle) { foreach (var kv in bundle.map) map[kv.Key] = kv.Value; }
        public void Remove(string key) { map.Remove(key); }
        public void Clear() { map.Clear(); }
        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public void PutDouble(string key, double value) => Put(key, value);
        public string GetString(string key) => Raw(key) as string;
        public string GetString(string key, string defaultValue) => Raw(key) as string ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Raw(key) is int i ? i : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Raw(key) switch { long l => l, int i => i, _ => defaultValue };
        public bool GetBoolean(string key, bool defaultValue = false) => Raw(key) is bool b ? b : defaultValue;
        public double GetDouble(string key, double defaultValue = 0) => Raw(key) switch { double d => d, float f => f, _ => defaultValue };
        public override string ToString() => "Bundle[{" + string.Join(", ", map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public class Looper : Java.Lang.Object
    {
        private Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => AndroidHost.IsUiThread ? MainLooper : null;
    }

    /// <summary>Every handler posts to the stand-in's one UI thread.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { AndroidHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { AndroidHost.PostDelayed(action, delayMillis); return true; }
    }
}

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        public Color(byte r, byte g, byte b, byte a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, (byte)255) { }
        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a) { }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue, 255);
        /// <summary>"#RRGGBB" or "#AARRGGBB" (as Android's Color.parseColor).</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString?.Trim().TrimStart('#') ?? "";
            if (hex.Length != 6 && hex.Length != 8) throw new ArgumentException("Unknown color: " + colorString);
            uint v = Convert.ToUInt32(hex, 16);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | v : v)));
        }
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear = 0, Src = 1, Dst = 2, SrcOver = 3, SrcIn = 5, SrcAtop = 9, Multiply = 13 }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public class ColorMatrix : Java.Lang.Object
    {
        public float Saturation { get; private set; } = 1;
        public void SetSaturation(float sat) { Saturation = sat; }
    }

    public class ColorMatrixColorFilter : ColorFilter
    {
        public ColorMatrixColorFilter(ColorMatrix matrix) { Matrix = matrix; }
        public ColorMatrix Matrix { get; }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family, TypefaceStyle style) { FamilyName = family; Style = style; }
        public string FamilyName { get; }
        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.FamilyName, style);
    }

    /// <summary>An image kept as its bytes with the size read from the PNG/GIF/JPEG header, or as pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] data = null, int[] pixels = null) { Width = width; Height = height; Data = data; Pixels = pixels; }
        public int Width { get; }
        public int Height { get; }
        internal byte[] Data { get; }
        internal int[] Pixels { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() { IsRecycled = true; }
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config) => new Bitmap(width, height, pixels: colors);
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, pixels: new int[width * height]);
        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, Data, (int[])Pixels?.Clone());
        public int GetPixel(int x, int y) => Pixels?[y * Width + x] ?? 0;
        public void SetPixel(int x, int y, Color color) { if (Pixels != null) Pixels[y * Width + x] = color.ToArgb(); }
        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int r = 0; r < height; r++) Array.Copy(pixels, offset + r * stride, Pixels, (y + r) * Width + x, width);
        }
        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            if (Data == null) return false;
            stream.Write(Data, 0, Data.Length);
            return true;
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }
            public static Config Argb8888 { get; } = new Config();
            public static Config Rgb565 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat() { }
            public static CompressFormat Png { get; } = new CompressFormat();
            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName) => System.IO.File.Exists(pathName) ? DecodeByteArray(System.IO.File.ReadAllBytes(pathName), 0, -1) : null;

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null) return null;
            var d = data.Skip(offset).Take(length < 0 ? data.Length : length).ToArray();
            int Be16(int i) => (d[i] << 8) | d[i + 1];
            int Be32(int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P') return new Bitmap(Be32(16), Be32(20), d);
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I') return new Bitmap(d[6] | (d[7] << 8), d[8] | (d[9] << 8), d);
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    int marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) return new Bitmap(Be16(i + 7), Be16(i + 5), d);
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
        public ColorFilter ColorFilter { get; set; }
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = new PorterDuffColorFilter(color, mode); }
        public void ClearColorFilter() { ColorFilter = null; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class PaintDrawable : ColorDrawable
    {
        public PaintDrawable(Color color) : base(color) { }
        public float[] CornerRadii { get; private set; }
        public void SetCornerRadii(float[] radii) { CornerRadii = radii; }
        public void SetCornerRadius(float radius) { CornerRadii = Enumerable.Repeat(radius, 8).ToArray(); }
    }

    /// <summary>A drawable (or colour) resource, kept as its id.</summary>
    internal sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int id) { ResourceId = id; }
        public int ResourceId { get; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, TextVariationEmailAddress = 32, TextVariationPassword = 128, TextFlagMultiLine = 0x20000 }

    public interface IInputFilter : IJavaObject { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string editable) { Editable = editable; }
        /// <summary>The text after the change.</summary>
        public string Editable { get; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            _ => value,
        };
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => 0;
        public static int Info(string tag, string msg) => 0;
        public static int Warn(string tag, string msg) { Console.Error.WriteLine("W/" + tag + ": " + msg); return 0; }
        public static int Error(string tag, string msg) { Console.Error.WriteLine("E/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Android.OS.Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public virtual double Latitude { get; set; }
        public virtual double Longitude { get; set; }
        public float Accuracy { get; set; } = 10;
        public long Time { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>Metres between the two points (haversine on a sphere of the Earth's mean radius).</summary>
        public float DistanceTo(Location dest)
        {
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
