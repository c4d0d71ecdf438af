// Stand-in for the phone's operating system at the app's start and for its user: it loads the app, starts it the
// way Android does (the [Application] class, then the MainLauncher activity, through AndroidHost.Start), shows the
// screen as text and performs the user's taps, typing, Back key, notification taps, camera and location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Device
{
    /// <summary>
    /// Drives the app in-process through AndroidHost, as a phone and its user would. Start empties
    /// the data folder when asked to, writes the API address into the stored configExternal
    /// preference, and then starts the app and waits until the UI thread is idle. PointAt keeps the
    /// preference's other keys and skips the write when the address already matches. Each user
    /// action runs on the UI thread through AndroidHost.Invoke and then waits for idleness; an
    /// unknown id, a view that is not visible, or a disabled target throws, so a failed step shows
    /// up as an exception. Only visible views count, and inside a ViewPager only the current page
    /// is walked. Screen renders the top activity, or the shown dialog's window, as indented text.
    /// It also appends toasts (cleared once read), external intents not yet shown and the last
    /// error not yet reported, so each of these appears only once.
    /// </summary>
    public class Phone
    {
        /// <summary>The app as installed on the phone.</summary>
        public static Assembly App => typeof(DeliveryMobile.AppDelegate).Assembly;

        int externalShown;
        Exception errorShown;

        /// <summary>Starts the app with dataDir as the phone's data folder (emptied first when reset) and the app's
        /// own setting configExternal pointed at apiUrl; returns once the UI thread is idle.</summary>
        public static Phone Start(string dataDir, string apiUrl, bool reset = true)
        {
            AndroidHost.Reset();
            dataDir = Path.GetFullPath(dataDir);
            if (reset && Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
            Directory.CreateDirectory(dataDir);
            AndroidHost.DataDir = dataDir;
            PointAt(apiUrl.TrimEnd('/'));
            AndroidHost.Start(App);
            AndroidHost.WaitIdle();
            return new Phone();
        }

        /// <summary>Sets apiUrl in the stored configExternal preference (the rest of a stored config is kept).</summary>
        static void PointAt(string apiUrl)
        {
            var prefs = AndroidHost.GetSharedPreferences("DeliveryMobile");
            JObject config = null;
            try { config = JsonConvert.DeserializeObject<JObject>(prefs.GetString("configExternal", null) ?? "", new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }
            catch (JsonException) { }
            config ??= new JObject();
            if ((string)config["apiUrl"] == apiUrl) return;
            config["apiUrl"] = apiUrl;
            prefs.Edit().PutString("configExternal", config.ToString(Formatting.None)).Commit();
        }

        public void Stop() => AndroidHost.Reset();

        #region User actions (each waits until the UI thread is idle)

        /// <summary>Taps the n-th (from 0) visible view with that id.</summary>
        public void Tap(string idName, int nth = 0) => Act(() =>
        {
            var v = Find(idName, nth);
            if (!v.Enabled) throw new InvalidOperationException(idName + " is disabled");
            v.PerformClick();
        });

        public void TapRow(string listIdName, int index) => Row(listIdName, index, false);
        public void LongTapRow(string listIdName, int index) => Row(listIdName, index, true);

        public void Type(string idName, string text) => Act(() =>
        {
            if (Find(idName) is not EditText field) throw new InvalidOperationException(idName + " is not a text field");
            if (!field.Enabled) throw new InvalidOperationException(idName + " is disabled");
            field.RequestFocus();
            field.Text = text;
        });

        public void Back()
        {
            AndroidHost.Back();
            AndroidHost.WaitIdle();
        }

        /// <summary>A tap on a push notification: the launcher activity starts with the message's extras.</summary>
        public void Push(IDictionary<string, string> extras)
        {
            var launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(Application.Context, launcher).AddFlags(ActivityFlags.NewTask);
            foreach (var e in extras) intent.PutExtra(e.Key, e.Value);
            if (Application.Context == null) AndroidHost.Start(App, intent);
            else AndroidHost.Invoke(() => Application.Context.StartActivity(intent));
            AndroidHost.WaitIdle();
        }

        /// <summary>The code in front of the camera from now on (null: nothing to scan, the scan is cancelled).</summary>
        public void Camera(string code) => AndroidHost.CameraScan = code == null ? null : () => code;

        public void SetLocation(double lat, double lon)
        {
            AndroidHost.Location = (lat, lon);
            AndroidHost.WaitIdle();
        }

        void Row(string listIdName, int index, bool longTap) => Act(() =>
        {
            if (Find(listIdName) is not ViewGroup list) throw new InvalidOperationException(listIdName + " is not a list");
            var row = list.GetChildAt(index) ?? throw new InvalidOperationException($"{listIdName} has no row {index}");
            if (list is ListView lv)
            {
                int pos = index - lv.HeaderViewsCount;
                long id = pos >= 0 && pos < (lv.Adapter?.Count ?? 0) ? lv.Adapter.GetItemId(pos) : -1;
                if (longTap) lv.PerformItemLongClick(row, index, id); else lv.PerformItemClick(row, index, id);
            }
            else if (longTap) row.PerformLongClick();
            else row.PerformClick();
        });

        static void Act(Action action)
        {
            AndroidHost.Invoke(action);
            AndroidHost.WaitIdle();
        }

        static View Find(string idName, int nth = 0)
        {
            int id = AndroidHost.IdOf(idName);
            if (id == 0) throw new InvalidOperationException("no id " + idName);
            var found = Visible(Root()).Where(v => v.Id == id).ElementAtOrDefault(nth);
            return found ?? throw new InvalidOperationException($"no visible view {idName}" + (nth > 0 ? " #" + nth : ""));
        }

        /// <summary>The dialog's window if a dialog is shown, else the top activity's.</summary>
        static View Root() => AndroidHost.TopDialog?.Dialog?.Window.DecorView ?? AndroidHost.TopActivity?.Window.DecorView;

        static IEnumerable<View> Visible(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewPager pager) { foreach (var c in Visible(pager.GetPageView(pager.CurrentItem))) yield return c; yield break; }
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in Visible(g.GetChildAt(i))) yield return c;
        }

        #endregion

        #region The screen as text

        public string Screen()
        {
            string text = null;
            AndroidHost.Invoke(() => text = Render());
            return text;
        }

        string Render()
        {
            var sb = new StringBuilder();
            var top = AndroidHost.TopActivity;
            if (top == null) sb.AppendLine("(no activity: the app is closed)");
            else
            {
                var title = top.GetType().Name;
                if (top is TabActivity tabs && tabs.TabHost?.CurrentTabTag is string tag) title += $" [tab {tag}]";
                for (var a = top; a is ActivityGroup g && g.LocalActivityManager.CurrentActivity is Activity child; a = child)
                    title += " > " + child.GetType().Name;
                sb.AppendLine("== " + title);
                var dialog = AndroidHost.TopDialog;
                if (dialog != null) sb.AppendLine("dialog " + dialog.GetType().Name);
                Dump(sb, Root(), 1);
            }
            lock (AndroidHost.Toasts)
            {
                foreach (var t in AndroidHost.Toasts) sb.AppendLine("toast " + Q(t));
                AndroidHost.Toasts.Clear();
            }
            lock (AndroidHost.ExternalIntents)
            {
                foreach (var i in AndroidHost.ExternalIntents.Skip(externalShown)) sb.AppendLine("outside " + Describe(i));
                externalShown = AndroidHost.ExternalIntents.Count;
            }
            if (AndroidHost.LastError != null && AndroidHost.LastError != errorShown)
            {
                errorShown = AndroidHost.LastError;
                sb.AppendLine($"error {errorShown.GetType().Name}: {errorShown.Message}");
            }
            return sb.ToString();
        }

        static void Dump(StringBuilder sb, View v, int depth)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            string id = AndroidHost.IdName(v.Id)?.Replace("android:id/", ""), pad = new string(' ', depth * 2), line = null;
            // A button without an id is named by its place in its parent: tap it with "row <parent id> <index>".
            string Named(string kind) => id != null ? kind + " " + id
                : v is Button && v.Parent is ViewGroup p ? $"{kind} [{Enumerable.Range(0, p.ChildCount).First(i => p.GetChildAt(i) == v)}]" : kind;
            switch (v)
            {
                case TabWidget tw:
                    sb.AppendLine(pad + Named("tabs"));
                    for (int i = 0; i < tw.ChildCount; i++)
                        if (tw.GetChildAt(i).Visibility == ViewStates.Visible)
                            sb.AppendLine($"{pad}  [{i}]{(tw.GetChildAt(i).Selected ? "*" : "")} {RowText(tw.GetChildAt(i))}");
                    return;
                case AdapterView list:
                    sb.AppendLine($"{pad}{Named("list")} ({list.ChildCount} rows)");
                    for (int i = 0; i < list.ChildCount; i++)
                        if (list.GetChildAt(i).Visibility == ViewStates.Visible) sb.AppendLine($"{pad}  [{i}] {RowText(list.GetChildAt(i))}");
                    return;
                case ViewPager pager:
                    sb.AppendLine($"{pad}{Named("pager")} page {pager.CurrentItem + 1}/{pager.Adapter?.Count ?? 0}");
                    Dump(sb, pager.GetPageView(pager.CurrentItem), depth + 1);
                    return;
                case WebView web: line = $"{Named("web")} {web.Url}"; break;
                case EditText field: line = $"{Named("field")} {Q(field.Text)}" + (string.IsNullOrEmpty(field.Hint) ? "" : " hint " + Q(field.Hint)); break;
                case CompoundButton check: line = $"{Named("toggle")} [{(check.Checked ? "x" : " ")}] {Q(check.Text)}"; break;
                case Button button: line = $"{Named("button")} {Q(button.Text)}"; break;
                case TextView label when !string.IsNullOrEmpty(label.Text): line = $"{Named("text")} {Q(label.Text)}"; break;
                case ImageView image when id != null: line = Named(image is ImageButton ? "imagebutton" : "image") + (image.Bitmap != null ? $" (photo {image.Bitmap.Width}x{image.Bitmap.Height})" : ""); break;
                case ViewGroup when id != null: line = id + ":"; break;
            }
            if (line != null) sb.AppendLine(pad + line + (v.Enabled ? "" : " (disabled)"));
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++) Dump(sb, g.GetChildAt(i), line != null ? depth + 1 : depth);
        }

        /// <summary>A list row on one line: its visible texts and checked states; buttons with their id.</summary>
        static string RowText(View row) => string.Join(" | ", Visible(row).Select(v => v switch
        {
            CompoundButton c => $"[{(c.Checked ? "x" : " ")}] {c.Text}".TrimEnd(),
            EditText or Button when AndroidHost.IdName(v.Id) is string id => $"{id} {Q(((TextView)v).Text)}",
            TextView t when !string.IsNullOrEmpty(t.Text) => t.Text.Replace("\n", " / "),
            _ => null,
        }).Where(s => s != null));

        static string Describe(Intent i)
        {
            if (i.Action == Intent.ActionChooser && i.Extras?.Get(Intent.ExtraIntent) is Intent inner) return "chooser: " + Describe(inner);
            var s = (i.Action?.Replace("android.intent.action.", "") ?? "") + (i.Data != null ? " " + i.Data : "");
            var extras = i.Extras;
            if (extras != null) foreach (var k in extras.KeySet()) s += $" {k.Replace("android.intent.extra.", "")}={Q(extras.Get(k)?.ToString())}";
            return s;
        }

        static string Q(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

        #endregion
    }
}
