/*
 * Android-side helpers that the forms call as static methods, with UtilContext as their one shared
 * state: each form stores itself there and toasts without their own context fall back to it. Every
 * preference read and write goes through the same private file, and each write commits at once.
 * Decimals and doubles are stored as invariant-culture text, so their getters parse what the
 * matching setters wrote and fall back to the default on a missing or unreadable value. The
 * colour, font, keyboard and map helpers work directly on the views or activity they are given.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Globalization;

namespace DeliveryMobile
{
    /// <summary>
    /// Android-side helpers: preferences, colours, fonts, toasts, keyboard, network, maps.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The screen in front; every form sets it, and toasts without a context use it.
        /// </summary>
        public static Activity UtilContext { get; set; }

        #region shared preferences

        // Decimals and doubles are kept as invariant text, so no precision is lost.
        private static ISharedPreferences Shared
        {
            // Fetched anew on each access; since every getter and setter goes through here, all
            // values share one private file.
            get { return Application.Context.GetSharedPreferences("DeliveryMobile", FileCreationMode.Private); }
        }

        public static string GetSharedString(string key, string defaultValue)
        {
            return Shared.GetString(key, defaultValue);
        }

        public static bool GetSharedBoolean(string key, bool defaultValue)
        {
            return Shared.GetBoolean(key, defaultValue);
        }

        public static int GetSharedInt(string key, int defaultValue)
        {
            return Shared.GetInt(key, defaultValue);
        }

        public static decimal GetSharedDecimal(string key, decimal defaultValue)
        {
            // A missing key yields null, which TryParse rejects, so the default is returned;
            // NumberStyles.Number takes a sign, decimal point and group separators but no
            // exponent.
            return decimal.TryParse(Shared.GetString(key, null), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static double GetSharedDouble(string key, double defaultValue)
        {
            // NumberStyles.Float accepts an exponent, which the "R" text written by SetSharedValue
            // can hold, e.g. "1E-05".
            return double.TryParse(Shared.GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static void SetSharedValue(string key, string value)
        {
            // Commit writes synchronously, so the value is stored once this returns; each bool,
            // int and remove below also commits at once.
            Shared.Edit().PutString(key, value).Commit();
        }

        public static void SetSharedValue(string key, bool value)
        {
            Shared.Edit().PutBoolean(key, value).Commit();
        }

        public static void SetSharedValue(string key, int value)
        {
            Shared.Edit().PutInt(key, value).Commit();
        }

        public static void SetSharedValue(string key, decimal value)
        {
            // Invariant culture keeps a dot as separator whatever the device locale, so 12.5m is
            // stored as "12.5" and GetSharedDecimal can read it back.
            SetSharedValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetSharedValue(string key, double value)
        {
            // "R" gives text that parses back to the same double, so the stored value loses no
            // precision.
            SetSharedValue(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static void RemoveKey(string key)
        {
            Shared.Edit().Remove(key).Commit();
        }

        #endregion

        #region colors

        /// <summary>
        /// "#rrggbb" (opaque) or "#aarrggbb".
        /// </summary>
        public static Color ColorFromHex(string hex)
        {
            // The text after any leading '#' is read as a base-16 number: "#ff8800" becomes
            // 0xFF8800.
            var value = Convert.ToUInt32(hex.TrimStart('#'), 16);
            // Six digits or fewer carry no alpha, so full alpha is added: 0xFF8800 | 0xFF000000 =
            // 0xFFFF8800, giving A 255, R 255, G 136, B 0.
            if (hex.TrimStart('#').Length <= 6) value |= 0xff000000;
            // Each shift moves one byte down and & 0xff keeps it alone; the alpha byte needs no
            // mask because it is the top one.
            return Color.Argb((int)(value >> 24), (int)(value >> 16) & 0xff, (int)(value >> 8) & 0xff, (int)value & 0xff);
        }

        /// <summary>
        /// A darker shade (80 %) of the colour, for the status bar.
        /// </summary>
        public static Color DarkenColor(this Color color)
        {
            // Integer arithmetic truncates: a channel of 255 gives 255 * 8 / 10 = 204, and alpha
            // is kept.
            return Color.Argb(color.A, color.R * 8 / 10, color.G * 8 / 10, color.B * 8 / 10);
        }

        /// <summary>
        /// True for light colours (dark text / light status bar go on them).
        /// </summary>
        public static bool IsLight(Color color)
        {
            // Weighted luminance on the 0–255 scale against its midpoint: white gives 255 and is
            // light, pure red gives 0.299 * 255 ≈ 76.2 and is dark.
            return 0.299 * color.R + 0.587 * color.G + 0.114 * color.B > 127.5;
        }

        public static bool IsTransparent(Color color)
        {
            return color.A == 0;
        }

        public static void SetTextColor(Color color, params TextView[] views)
        {
            // Null entries are skipped, so optional views can be passed as they are.
            foreach (var view in views) view?.SetTextColor(color);
        }

        public static void SetGrayscale(ImageView imageView, bool isGrayscale)
        {
            if (!isGrayscale)
            {
                imageView.ClearColorFilter();
                return;
            }
            var matrix = new ColorMatrix();
            // Saturation 0 turns every pixel grey; passing false clears any colour filter on the
            // view, not only one set here.
            matrix.SetSaturation(0);
            imageView.SetColorFilter(new ColorMatrixColorFilter(matrix));
        }

        #endregion

        #region fonts

        /// <summary>
        /// The app font key (AppConfig.*TextFont) used when a call names none.
        /// </summary>
        private const string fontDefault = "font1";

        public static void SetTextFont(params TextView[] views) => ApplyFont(fontDefault, null, false, views);
        public static void SetTextFont(bool isBold, params TextView[] views) => ApplyFont(fontDefault, null, isBold, views);
        public static void SetTextFont(float size, params TextView[] views) => ApplyFont(fontDefault, size, false, views);
        public static void SetTextFont(float size, bool isBold, params TextView[] views) => ApplyFont(fontDefault, size, isBold, views);
        public static void SetTextFont(string font, params TextView[] views) => ApplyFont(font, null, false, views);
        public static void SetTextFont(string font, bool isBold, params TextView[] views) => ApplyFont(font, null, isBold, views);
        public static void SetTextFont(bool isBold, string font, params TextView[] views) => ApplyFont(font, null, isBold, views);
        public static void SetTextFont(string font, float size, bool isBold, params TextView[] views) => ApplyFont(font, size, isBold, views);
        public static void SetTextFontBold(params TextView[] views) => ApplyFont(fontDefault, null, true, views);
        public static void SetTextFontBold(float size, params TextView[] views) => ApplyFont(fontDefault, size, true, views);

        /// <summary>
        /// Sets the font family and style, and the size in sp when given.
        /// </summary>
        private static void ApplyFont(string font, float? size, bool isBold, TextView[] views)
        {
            var style = isBold ? TypefaceStyle.Bold : TypefaceStyle.Normal;
            // A null font name falls back to the default key, and the same style is passed again
            // to SetTypeface for each view.
            var typeface = Typeface.Create(font ?? fontDefault, style);
            foreach (var view in views)
            {
                if (view == null) continue;
                view.SetTypeface(typeface, style);
                // The TextSize setter reads the value as sp; without a size each view keeps its
                // current size.
                if (size != null) view.TextSize = size.Value;
            }
        }

        #endregion

        #region check buttons

        public static int ResourceCheckButtonOn { get { return Resource.Drawable.check_button_on; } }
        public static int ResourceCheckButtonOff { get { return Resource.Drawable.check_button_off; } }
        public static int ResourceCheckButtonBonusOn { get { return Resource.Drawable.check_button_bonus_on; } }
        public static int ResourceCheckButtonBonusOff { get { return Resource.Drawable.check_button_bonus_off; } }

        #endregion

        #region toast, keyboard, network

        /// <summary>
        /// context: an Android Context (activity or application); otherwise the front screen is used.
        /// </summary>
        public static void ToastShow(string message, ToastLength length = ToastLength.Short, object context = null)
        {
            // The context argument is used only when it is an Android Context; otherwise the front
            // screen, and failing that the application context, shows the toast.
            Toast.MakeText(context as Context ?? UtilContext ?? Application.Context, message, length).Show();
        }

        /// <summary>
        /// length as ToastLengthShow: 0 short, 1 long.
        /// </summary>
        public static void ToastShow(string message, int length, object context = null)
        {
            // Only a value equal to ToastLengthShow.Long gives a long toast; any other number
            // gives a short one.
            ToastShow(message, length == ToastLengthShow.Long ? ToastLength.Long : ToastLength.Short, context);
        }

        public static bool IsOnline(object context)
        {
            // No connectivity service or no active network counts as offline.
            var manager = (context as Context ?? Application.Context).GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            return manager?.ActiveNetworkInfo?.IsConnected ?? false;
        }

        public static void HideKeyboard(Activity activity)
        {
            var manager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // The window token of the activity's decor view identifies the window whose keyboard
            // is closed; a null activity makes the call do nothing.
            manager?.HideSoftInputFromWindow(activity.Window?.DecorView?.WindowToken, HideSoftInputFlags.None);
        }

        public static void ShowKeyboard(Activity activity)
        {
            var manager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // ToggleSoftInput switches the keyboard's state with a forced show, rather than asking
            // for a plain show.
            manager?.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        public static void ShowKeyboard(EditText editText)
        {
            // Focus comes first, because ShowSoftInput opens the keyboard for a view that has
            // focus.
            editText.RequestFocus();
            var manager = editText.Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            manager?.ShowSoftInput(editText, ShowFlags.Implicit);
        }

        #endregion

        #region views, maps

        /// <summary>
        /// Gives a list inside a scroll view the height of all its rows.
        /// </summary>
        public static void SetListViewHeightBasedOnChildren(this ListView listView)
        {
            var adapter = listView?.Adapter;
            if (adapter == null) return;
            int height = 0;
            for (int i = 0; i < adapter.Count; i++)
            {
                // Each row is built fresh, with no recycled view, and Measure(0, 0) passes
                // UNSPECIFIED specs, so MeasuredHeight is the row's natural height.
                var item = adapter.GetView(i, null, listView);
                item.Measure(0, 0);
                height += item.MeasuredHeight;
            }
            var layoutParams = listView.LayoutParameters;
            // Dividers sit only between rows: three rows of 48 px with a 2 px divider give 144 + 2
            // * 2 = 148; an empty adapter gives 0.
            layoutParams.Height = height + listView.DividerHeight * Math.Max(adapter.Count - 1, 0);
            listView.LayoutParameters = layoutParams;
            listView.RequestLayout();
        }

        /// <summary>
        /// True when Google Play services (which the maps need) are installed.
        /// </summary>
        public static bool CheckGooglePlayServiceAvailability(Activity activity)
        {
            try
            {
                // GetPackageInfo throws when the package is missing, and the catch turns that, or
                // any other failure, into false; only the presence of the package is checked.
                return activity.PackageManager.GetPackageInfo("com.google.android.gms", 0) != null;
            }
            catch
            {
                return false;
            }
        }

        public static void OpenMapsApp(string address, Activity context)
        {
            // The "geo:0,0?q=" form asks a maps app to search for the text; the address is
            // percent-escaped and null becomes an empty query.
            context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("geo:0,0?q=" + System.Uri.EscapeDataString(address ?? string.Empty))));
        }

        public static void OpenMapsApp(double latitude, double longitude, Activity context)
        {
            // Invariant culture keeps a dot in each number and a comma only between them, e.g.
            // "1.5,2.25"; the point is used both as the location and as the query.
            var point = string.Format(CultureInfo.InvariantCulture, "{0},{1}", latitude, longitude);
            context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse($"geo:{point}?q={point}")));
        }

        #endregion
    }
}
