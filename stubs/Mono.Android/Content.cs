// Stand-in of the Android host: Android.Content (Context, Intent, preferences, resources, package manager),
// Android.Net, Android.Database, Android.Provider, Android.Manifest/Android.Resource and the support compat classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    public sealed class Resource
    {
        public sealed class Color { public const int Transparent = 0x0106000d; }
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int Tabcontent = 0x01020011;
            public const int Tabhost = 0x01020012;
            public const int Tabs = 0x01020013;
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000 }

    public enum FileCreationMode { Private = 0 }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            LocationService => Android.Locations.LocationManager.Instance,
            LayoutInflaterService => Android.Views.LayoutInflater.From(this),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            ConnectivityService => new Android.Net.ConnectivityManager(),
            _ => null,
        };
        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivityFrom(this, intent, -1);
        public virtual void StartActivity(Intent intent, Bundle options) => StartActivity(intent);
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Context ApplicationContext => Application.Context;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Resources Resources => Resources.System;
        public virtual string PackageName => AndroidHost.PackageName;
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => AndroidHost.GetSharedPreferences(name);
        public virtual Java.IO.File FilesDir => AndroidHost.Folder("files");
        public virtual Java.IO.File CacheDir => AndroidHost.Folder("cache");
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private Bundle extras;
        internal System.Type TargetType;

        public Intent() { }
        public Intent(Context packageContext, System.Type type) { TargetType = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        /// <summary>
        /// Extras that exist but are empty, as after PutExtras with an empty bundle, give null
        /// here, where Android returns an empty copy.
        /// </summary>
        public Bundle Extras => extras == null || extras.IsEmpty ? null : new Bundle(extras);
        private Bundle E => extras ??= new Bundle();

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetClass(Context packageContext, System.Type type) { TargetType = type; return this; }
        public Intent PutExtra(string name, string value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { E.Put(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { if (bundle != null) E.PutAll(bundle); return this; }
        public Intent PutExtras(Intent src) { if (src?.extras != null) E.PutAll(src.extras); return this; }
        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public static Intent CreateChooser(Intent target, string title)
            => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        public override string ToString()
            => $"Intent {{ act={Action} dat={Data} typ={Type} cmp={TargetType?.Name} extras={extras} }}";
    }

    public class ContentResolver : Java.Lang.Object
    {
        // No content providers on the stand-in device: every query answers an empty cursor.
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => new Android.Database.EmptyCursor();
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject { }

    /// <summary>One preference file, kept as JSON in DataDir/shared_prefs/&lt;name&gt;.json (edits apply at once, Commit/Apply write the file).</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string path;
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            this.path = path;
            if (!System.IO.File.Exists(path)) return;
            using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(path));
            foreach (var p in doc.RootElement.EnumerateObject())
                map[p.Name] = p.Value.ValueKind switch
                {
                    System.Text.Json.JsonValueKind.String => p.Value.GetString(),
                    System.Text.Json.JsonValueKind.True => true,
                    System.Text.Json.JsonValueKind.False => false,
                    System.Text.Json.JsonValueKind.Number => p.Value.TryGetInt64(out var l) ? l : p.Value.GetDouble(),
                    _ => null,
                };
        }

        private T Get<T>(string key, T def, Func<object, T> conv) { lock (map) return map.TryGetValue(key, out var v) && v != null ? conv(v) : def; }
        private ISharedPreferencesEditor Put(string key, object value) { lock (map) map[key] = value; return this; }

        /// <summary>
        /// A stored value that is not a string gives defValue here, where Android throws
        /// ClassCastException.
        /// </summary>
        public string GetString(string key, string defValue) => Get(key, defValue, v => v as string ?? defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue, v => v is bool b ? b : defValue);
        /// <summary>
        /// Any stored number converts here: a double read from the file is rounded, so 2.6 gives 3.
        /// Android throws ClassCastException for a value not stored as an int.
        /// </summary>
        public int GetInt(string key, int defValue) => Get(key, defValue, v => Convert.ToInt32(v));
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor Remove(string key) { lock (map) map.Remove(key); return this; }
        /// <summary>
        /// Always true here, and a failed write throws instead, where Android's commit returns
        /// false.
        /// </summary>
        public bool Commit()
        {
            lock (map)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(map, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public class ActivityInfo : Java.Lang.Object { }
    public enum LaunchMode { SingleTop = 1 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package name and flags are ignored, so an unknown name still gets an answer; Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, int flags)
            => new PackageInfo { VersionName = AndroidHost.VersionName };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();
        public sealed class Theme : Java.Lang.Object { }

        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public virtual Android.Graphics.Color GetColor(int id) => AndroidHost.Res.Color(id);
        /// <summary>
        /// The id is ignored and any id gives a new drawable; Android throws
        /// Resources.NotFoundException for an id that does not exist.
        /// </summary>
        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable();
        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public virtual float GetDimension(int id) => AndroidHost.Res.Dimension(id);
        /// <summary>
        /// Math.Round rounds halves to even and lets small sizes reach 0, so 2.5 gives 2 and 0.3
        /// gives 0 here; Android gives 3 and 1, keeping any nonzero size at least one pixel.
        /// </summary>
        public virtual int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
        public virtual int GetIdentifier(string name, string defType, string defPackage) => AndroidHost.Res.Identifier(name, defType, defPackage);
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Android.Graphics.Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Always a connected network here; Android gives null when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
    }

    internal sealed class EmptyCursor : Java.Lang.Object, ICursor
    {
        public int Count => 0;
        public bool MoveToFirst() => false;
        public int GetColumnIndexOrThrow(string columnName) => throw new ArgumentException("column '" + columnName + "' does not exist");
        /// <summary>
        /// Gives null here; on Android reading a column while the cursor is on no row throws
        /// CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => null;
    }
}

namespace Android.Provider
{
    public sealed class ContactsContract
    {
        public sealed class CommonDataKinds
        {
            public sealed class Phone
            {
                public const string Number = "data1";
                public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
            }
        }
    }

    public sealed class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat
    {
        // Every permission is granted on the stand-in device, so there is never a rationale or a request to show.
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
        /// <summary>
        /// Does nothing here, so no permission dialog shows and no result callback follows; Android
        /// asks the user and reports to OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        public static PermissionCheckResult CheckSelfPermission(Android.Content.Context context, string permission) => new PermissionCheckResult(Permission.Granted);
    }

    /// <summary>The result of CheckSelfPermission: callers compare it both with a Permission and with an int.</summary>
    public readonly struct PermissionCheckResult
    {
        private readonly Permission value;
        public PermissionCheckResult(Permission value) { this.value = value; }
        public static implicit operator Permission(PermissionCheckResult r) => r.value;
        public static implicit operator int(PermissionCheckResult r) => (int)r.value;
    }
}
