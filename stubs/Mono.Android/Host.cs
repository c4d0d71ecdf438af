// Stand-in of the Android host: AndroidHost, the host API the device and the tests use (not Android API), and the
// host's own work: the UI thread, the activity stack, dialogs, toasts, external intents, preferences, resources
// and the layout inflater.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class AndroidHost
    {
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static Thread uiThread;
        private static int generation, delayedPending, httpInFlight;
        private static bool busy;
        private static long lastActivity;
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly List<DialogFragment> dialogs = new List<DialogFragment>();
        private static readonly Dictionary<string, SharedPreferences> prefs = new Dictionary<string, SharedPreferences>();
        private static (double Latitude, double Longitude)? location;
        private static Assembly app;
        private static Dictionary<string, Type> viewTypes;

        static AndroidHost() { DiagnosticListener.AllListeners.Subscribe(new HttpObserver()); }

        #region Host API

        /// <summary>The device's data folder (shared_prefs/, files/, cache/).</summary>
        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "android-standin-data");
        public static List<string> Toasts { get; } = new List<string>();
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();
        public static Func<string> CameraScan { get; set; }
        public static Exception LastError { get; private set; }
        public static (double Latitude, double Longitude)? Location
        {
            get => location;
            set { location = value; Android.Locations.LocationManager.Instance.LocationSet(); }
        }
        public static Activity TopActivity { get { lock (stack) return stack.LastOrDefault(); } }
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        /// <summary>The activity whose screen is in front: TopActivity, or the current child of its ActivityGroup (recursively).</summary>
        public static Activity CurrentActivity
        {
            get
            {
                var a = TopActivity;
                while (a is ActivityGroup g && g.LocalActivityManager.CurrentActivity != null) a = g.LocalActivityManager.CurrentActivity;
                return a;
            }
        }
        public static DialogFragment TopDialog { get { lock (dialogs) return dialogs.LastOrDefault(); } }

        public static void Start(Assembly appAssembly, Intent launchIntent = null)
        {
            app = appAssembly;
            viewTypes = null;
            Res = new ResourceTable(appAssembly);
            ReadManifest(Path.Combine(Path.GetDirectoryName(appAssembly.Location) ?? "", "AndroidManifest.xml"));
            Invoke(() =>
            {
                var types = appAssembly.GetTypes();
                var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = appType == null ? new Application()
                    : (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Context = application;
                application.OnCreate();
                var main = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var intent = new Intent(application, main).SetAction(Intent.ActionMain);
                if (launchIntent != null) intent.PutExtras(launchIntent).AddFlags(launchIntent.Flags).SetData(launchIntent.Data);
                StartActivityFrom(application, intent, -1);
            });
        }

        /// <summary>Ends the UI thread, activities, dialogs, toasts and the host's statics; Start may be called again.</summary>
        public static void Reset()
        {
            lock (gate) { generation++; queue.Clear(); uiThread = null; delayedPending = 0; busy = false; Monitor.PulseAll(gate); }
            lock (stack) stack.Clear();
            lock (dialogs) dialogs.Clear();
            lock (prefs) prefs.Clear();
            lock (Toasts) Toasts.Clear();
            lock (ExternalIntents) ExternalIntents.Clear();
            Android.Locations.LocationManager.Instance.Clear();
            location = null;
            LastError = null;
            CameraScan = null;
            Application.Context = null;
        }

        public static void Post(Action action) => Enqueue(generation, action);

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
        public static void Invoke(Action action)
        {
            if (IsUiThread) { action(); return; }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { action(); done.SetResult(true); } catch (Exception e) { done.SetException(e); } });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>True once the UI queue, the delayed posts and the process's HTTP requests have all been quiet for quietMs.</summary>
        public static bool WaitIdle(int quietMs = 300, int timeoutMs = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                lock (gate)
                {
                    bool idle = queue.Count == 0 && !busy && delayedPending == 0 && Volatile.Read(ref httpInFlight) == 0;
                    if (!idle) lastActivity = Environment.TickCount64;
                    else if (Environment.TickCount64 - lastActivity >= quietMs) return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Polls condition on the UI thread until it holds (true) or the time is up (false).</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                bool ok = false;
                Invoke(() => ok = condition());
                if (ok) return true;
                Thread.Sleep(20);
            } while (sw.ElapsedMilliseconds < timeoutMs);
            return false;
        }

        /// <summary>The Back key: cancels a cancelable dialog, else goes to the front activity (OnKeyDown/OnKeyUp, then to its parents).</summary>
        public static void Back() => Invoke(() =>
        {
            var d = TopDialog;
            if (d != null) { if (d.Cancelable) { d.OnCancel(d.Dialog); d.Dismiss(); } return; }
            for (var a = CurrentActivity; a != null; a = a.Parent)
                if (a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)))
                {
                    a.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
                    return;
                }
        });

        public static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (prefs)
            {
                // Unlike Android, which keeps each preferences file as shared_prefs/<name>.xml,
                // this stub keeps it as a JSON file.
                if (!prefs.TryGetValue(name, out var p)) prefs[name] = p = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".json"));
                return p;
            }
        }

        public static string IdName(int id) => Res?.IdName(id) ?? FrameworkIds.FirstOrDefault(kv => kv.Value == id).Key;
        public static int IdOf(string name)
        {
            name = name.Replace("@+id/", "").Replace("@id/", "");
            if (FrameworkIds.TryGetValue(name, out var fid)) return fid;
            int id = Res?.Id(name, false) ?? 0;
            return id != 0 ? id : FrameworkIds.TryGetValue("android:id/" + name, out fid) ? fid : 0;
        }
        public static string LayoutName(int id) => Res?.Name("Layout", id);

        #endregion

        #region UI thread

        internal static bool IsUiThread => Thread.CurrentThread == uiThread && uiThread != null;

        internal static void PostDelayed(Action action, long delayMillis)
        {
            int gen = generation;
            lock (gate) delayedPending++;
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ =>
            {
                lock (gate) { if (gen != generation) return; delayedPending--; }
                Enqueue(gen, action);
            });
        }

        private static void Enqueue(int gen, Action action)
        {
            lock (gate)
            {
                if (gen != generation) return;
                if (uiThread == null)
                {
                    uiThread = new Thread(() => Loop(gen)) { IsBackground = true, Name = "android-ui" };
                    uiThread.Start();
                }
                queue.Enqueue(action);
                lastActivity = Environment.TickCount64;
                Monitor.PulseAll(gate);
            }
        }

        private static void Loop(int gen)
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(gen));
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (gen == generation && queue.Count == 0) Monitor.Wait(gate);
                    if (gen != generation) return;
                    action = queue.Dequeue();
                    busy = true;
                }
                // An exception from a posted action is recorded and logged, and the loop goes on
                // to the next action. On Android, an uncaught exception on the main thread ends
                // the app's process.
                try { action(); }
                catch (Exception e) { Report(e); }
                finally { lock (gate) { busy = false; lastActivity = Environment.TickCount64; } }
            }
        }

        private static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            LastError ??= e;
            Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
        }

        private sealed class UiContext : SynchronizationContext
        {
            private readonly int gen;
            public UiContext(int gen) { this.gen = gen; }
            public override void Post(SendOrPostCallback d, object state) => Enqueue(gen, () => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Counts the process's HttpClient requests in flight (the diagnostics events of System.Net.Http).</summary>
        private sealed class HttpObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener) { if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this); }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpInFlight);
                else return;
                lock (gate) lastActivity = Environment.TickCount64;
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        #endregion

        #region Activities, dialogs, toasts

        internal static string PackageName { get; private set; } = "com.deliverymobile";
        internal static string VersionName { get; private set; } = "1.0";

        private static void ReadManifest(string path)
        {
            if (!File.Exists(path)) return;
            var root = XDocument.Load(path).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageName = (string)root.Attribute("package") ?? PackageName;
            VersionName = (string)root.Attribute(android + "versionName") ?? VersionName;
        }

        internal static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(DataDir, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>The app's activity an intent names (by type or intent-filter action); null for an outside app.</summary>
        internal static Type ResolveActivity(Intent intent)
        {
            if (intent.TargetType != null) return intent.TargetType;
            var types = app?.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract) ?? Enumerable.Empty<Type>();
            // Only an action with no data is matched against the app's intent filters here.
            // Android also matches intents that carry data against the filters' data, scheme and
            // MIME rules.
            if (intent.Action != null && intent.Data == null)
                return types.FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            return null;
        }

        internal static bool SameIntent(Intent a, Intent b)
            => a != null && b != null && a.TargetType == b.TargetType && a.Action == b.Action && a.Data?.ToString() == b.Data?.ToString();

        internal static Activity CreateActivity(Type type, Intent intent)
        {
            var a = (Activity)Activator.CreateInstance(type, true);
            a.Intent = intent;
            return a;
        }

        /// <summary>StartActivity(ForResult) from any context: an app activity is launched on the UI thread
        /// (ClearTop, SingleTop and the activity's launch mode apply); any other intent goes to ExternalIntents.</summary>
        internal static void StartActivityFrom(Context from, Intent intent, int requestCode)
        {
            var type = ResolveActivity(intent);
            // On Android, startActivity throws ActivityNotFoundException when no activity can
            // handle the intent. This stub never throws here; it records the intent in
            // ExternalIntents.
            if (type == null) { lock (ExternalIntents) ExternalIntents.Add(intent); return; }
            Post(() => Launch(from as Activity, type, intent, requestCode));
        }

        private static void Launch(Activity caller, Type type, Intent intent, int requestCode)
        {
            var flags = intent.Flags;
            // Of the activity's launch modes, only SingleTop is honoured here. Android also
            // applies singleTask and singleInstance, which reuse an existing instance in its task
            // instead of creating a new one.
            bool singleTop = flags.HasFlag(ActivityFlags.SingleTop) || type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var a in Activities.AsEnumerable().Reverse()) Remove(a);
            else if (flags.HasFlag(ActivityFlags.ClearTop))
            {
                var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    while (TopActivity != existing) Remove(TopActivity);
                    if (singleTop) { Renew(existing, intent); return; }
                    Remove(existing);
                }
            }
            else if (singleTop && TopActivity?.GetType() == type && !TopActivity.IsFinishing) { Renew(TopActivity, intent); return; }

            var act = CreateActivity(type, intent);
            if (requestCode >= 0) { act.Caller = caller; act.RequestCode = requestCode; }
            var prev = TopActivity;
            prev?.PerformPause();
            lock (stack) stack.Add(act);
            act.PerformCreate(null);
            if (!act.IsFinishing && TopActivity == act) act.PerformResume();
            if (prev != null && !prev.IsDestroyed) prev.PerformStop();
        }

        private static void Renew(Activity a, Intent intent)
        {
            a.PerformPause();
            a.PerformNewIntent(intent);
            a.PerformResume();
        }

        private static void Remove(Activity a)
        {
            lock (stack) stack.Remove(a);
            a.IsFinishing = true;
            a.PerformPause();
            a.PerformStop();
            a.PerformDestroy();
            lock (dialogs) dialogs.RemoveAll(d => d.Activity == a);
        }

        /// <summary>Finish of a top-level activity: on the UI thread it leaves the stack, its result goes to the
        /// caller's OnActivityResult, the activity below resumes, then it stops and is destroyed.</summary>
        internal static void Finish(Activity a)
        {
            if (a.IsFinishing) return;
            a.IsFinishing = true;
            Post(() =>
            {
                bool wasTop;
                lock (stack)
                {
                    int i = stack.IndexOf(a);
                    if (i < 0) return;
                    wasTop = i == stack.Count - 1;
                    stack.RemoveAt(i);
                }
                a.PerformPause();
                if (a.Caller != null && !a.Caller.IsDestroyed) a.Caller.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
                if (wasTop) TopActivity?.PerformResume();
                a.PerformStop();
                a.PerformDestroy();
                lock (dialogs) dialogs.RemoveAll(d => d.Activity == a);
            });
        }

        internal static void ShowDialog(DialogFragment d) { lock (dialogs) dialogs.Add(d); }
        internal static bool HideDialog(DialogFragment d) { lock (dialogs) return dialogs.Remove(d); }
        internal static void AddToast(string text) { lock (Toasts) Toasts.Add(text); }

        #endregion

        #region Resources and layouts

        internal static ResourceTable Res { get; private set; }

        internal static readonly Dictionary<string, int> FrameworkIds = new Dictionary<string, int>
        {
            ["android:id/content"] = Android.Resource.Id.Content,
            ["android:id/tabcontent"] = Android.Resource.Id.Tabcontent,
            ["android:id/tabhost"] = Android.Resource.Id.Tabhost,
            ["android:id/tabs"] = Android.Resource.Id.Tabs,
        };

        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        /// <summary>LayoutInflater.Inflate: builds the views of the layout file (Resources/layout beside the app assembly).</summary>
        internal static View Inflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            var file = Res?.LayoutFile(resource) ?? throw new InvalidOperationException($"Layout resource 0x{resource:x} ({Res?.Name("Layout", resource) ?? "unknown"}) has no file");
            var element = Res.Layout(file);
            // Android throws an InflateException for a merge layout unless root is non-null and
            // attachToRoot is true. This stub always adds the merge's children to root, whatever
            // attachToRoot is.
            if (element.Name.LocalName == "merge")
            {
                foreach (var c in element.Elements()) AddBuilt(context, c, root);
                return root;
            }
            var view = Build(context, element, root);
            if (root != null && attachToRoot) { root.AddView(view, view.LayoutParameters); return root; }
            return view;
        }

        private static void AddBuilt(Context context, XElement e, ViewGroup parent)
        {
            if (e.Name.LocalName == "requestFocus") { (parent as View)?.RequestFocus(); return; }
            var v = Build(context, e, parent);
            if (v != null) parent.AddView(v, v.LayoutParameters);
        }

        private static View Build(Context context, XElement e, ViewGroup parent)
        {
            string tag = e.Name.LocalName;
            View view;
            if (tag == "include")
            {
                // Android applies the include tag's layout_* attributes and visibility to the
                // included root view. This stub copies only android:id from the include tag.
                var name = ((string)e.Attribute("layout") ?? "").Split('/').Last();
                view = Inflate(context, Res.Id("Layout", name), parent, false);
                if (e.Attribute(A + "id") != null) view.Id = IdOfAttribute((string)e.Attribute(A + "id"));
                return view;
            }
            if (tag == "fragment") return BuildFragment(context, e, parent);

            var type = ViewType(tag == "view" ? (string)e.Attribute("class") : tag) ?? throw new InvalidOperationException("No view class for <" + tag + ">");
            // The attribute set handed to a view's constructor is always empty here, so a view
            // cannot read its XML attributes the way an Android view does. Only the attributes in
            // ApplyAttributes take effect.
            var attrs = new AttributeSet();
            var ctor2 = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            view = ctor2 != null ? (View)ctor2.Invoke(new object[] { context, attrs }) : (View)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context }, null);
            ApplyAttributes(view, e, parent);
            if (view is ViewGroup group)
                foreach (var c in e.Elements()) AddBuilt(context, c, group);
            return view;
        }

        private static View BuildFragment(Context context, XElement e, ViewGroup parent)
        {
            var name = (string)e.Attribute(A + "name") ?? (string)e.Attribute("class");
            var type = ViewType(name) ?? throw new InvalidOperationException("No fragment class " + name);
            var fragment = (Fragment)Activator.CreateInstance(type, true);
            int id = IdOfAttribute((string)e.Attribute(A + "id"));
            (context as Activity)?.FragmentManager.Add(id, fragment);
            // Android attaches a fragment before calling its onCreate and runs the rest of its
            // lifecycle through the FragmentManager. This stub calls only OnCreate and then
            // OnCreateView.
            fragment.OnCreate(null);
            // Android throws an IllegalStateException when a fragment declared by a fragment tag
            // returns no view. This stub puts an empty FrameLayout in its place.
            var view = fragment.OnCreateView(LayoutInflater.From(context), parent, null) ?? new FrameLayout(context);
            fragment.View = view;
            ApplyAttributes(view, e, parent);
            return view;
        }

        /// <summary>
        /// Only these attributes are applied: id, size, visibility, enabled, orientation, texts,
        /// hint, checked and drawable src or background. Attributes such as margins, padding,
        /// gravity, weight and text colours, which Android applies, are ignored.
        /// </summary>
        private static void ApplyAttributes(View view, XElement e, ViewGroup parent)
        {
            string Attr(string n) => (string)e.Attribute(A + n);
            if (Attr("id") is string id) view.Id = IdOfAttribute(id);
            int w = Size(Attr("layout_width")), h = Size(Attr("layout_height"));
            view.LayoutParameters = parent switch
            {
                LinearLayout => new LinearLayout.LayoutParams(w, h),
                RelativeLayout => new RelativeLayout.LayoutParams(w, h),
                FrameLayout => new FrameLayout.LayoutParams(w, h),
                _ => new ViewGroup.MarginLayoutParams(w, h),
            };
            if (Attr("visibility") is string vis) view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr("enabled") == "false") view.Enabled = false;
            if (view is LinearLayout ll && Attr("orientation") == "vertical") ll.Orientation = Orientation.Vertical;
            if (view is ToggleButton tb) { if (Attr("textOn") is string on) tb.TextOn = Text(on); if (Attr("textOff") is string off) tb.TextOff = Text(off); }
            if (view is TextView tv)
            {
                if (Attr("text") is string text) tv.Text = Text(text);
                if (Attr("hint") is string hint) tv.Hint = Text(hint);
            }
            if (view is CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ImageView iv && Attr("src") is string src && src.StartsWith("@drawable/")) iv.SetImageResource(Res.Id("Drawable", src.Substring(10)));
            if (Attr("background") is string bg && bg.StartsWith("@drawable/")) view.SetBackgroundResource(Res.Id("Drawable", bg.Substring(10)));
        }

        private static int IdOfAttribute(string value)
        {
            if (value == null) return View.NoId;
            // Only the four framework ids in FrameworkIds are known here. Any other @android:id
            // value, which Android would resolve, gives View.NoId.
            if (value.StartsWith("@android:id/")) return FrameworkIds.TryGetValue("android:id/" + value.Substring(12), out var f) ? f : View.NoId;
            return Res.Id(value.Substring(value.IndexOf('/') + 1), true);
        }

        private static int Size(string value) => value switch
        {
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            _ => (int)Math.Round(Res.ToPixels(value)),
        };

        private static string Text(string value)
        {
            if (value.StartsWith("@string/")) return Res.StringValue(value.Substring(8)) ?? "";
            return value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        /// <summary>The view (or fragment) class of a layout tag: Android widget names, Java-qualified names
        /// matching a .NET full name, or a class's [Register] name; found in this assembly, the app and its references.</summary>
        private static Type ViewType(string tag)
        {
            if (viewTypes == null)
            {
                var map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                var assemblies = new List<Assembly> { typeof(View).Assembly };
                if (app != null)
                {
                    assemblies.Add(app);
                    foreach (var r in app.GetReferencedAssemblies()) try { assemblies.Add(Assembly.Load(r)); } catch { }
                }
                foreach (var t in assemblies.Distinct().SelectMany(SafeTypes).Where(t => typeof(View).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t)))
                {
                    map[t.FullName.Replace('+', '.')] = t;
                    if (t.GetCustomAttribute<RegisterAttribute>() is RegisterAttribute reg) map[reg.Name.Replace('/', '.')] = t;
                    if (t.Assembly == typeof(View).Assembly && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" || t.Namespace == "Android.Webkit")) map.TryAdd(t.Name, t);
                }
                viewTypes = map;
            }
            return tag != null && viewTypes.TryGetValue(tag, out var type) ? type : null;
        }

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private sealed class AttributeSet : Java.Lang.Object, IAttributeSet { }

        #endregion
    }

    /// <summary>The app's Resource class (name ↔ id per kind) and its values/*.xml (strings, colours, dimensions).</summary>
    internal sealed class ResourceTable
    {
        private readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly string dir;
        private int nextSynthetic = 0x7f7f0000;

        public ResourceTable(Assembly app)
        {
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            foreach (var kind in resource?.GetNestedTypes() ?? new Type[0])
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    Add(kind.Name, f.Name, (int)f.GetValue(null));
            dir = Path.Combine(Path.GetDirectoryName(app.Location) ?? "", "Resources");
            if (!Directory.Exists(dir)) dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            var valuesDir = Path.Combine(dir, "values");
            if (Directory.Exists(valuesDir))
                foreach (var file in Directory.GetFiles(valuesDir, "*.xml"))
                    foreach (var e in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                        values[e.Name.LocalName + "/" + (string)e.Attribute("name")] = e.Value;
        }

        private void Add(string kind, string name, int id)
        {
            if (!ids.TryGetValue(kind, out var m)) ids[kind] = m = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            m[name] = id;
            names.TryAdd(id, (kind, name));
        }

        public string Name(string kind, int id) => names.TryGetValue(id, out var n) && n.Kind == kind ? n.Name : null;
        public int Id(string kind, string name) => ids.TryGetValue(kind, out var m) && m.TryGetValue(name, out var id) ? id : 0;
        /// <summary>An id name of a layout: from Resource.Id, else (create) a new id that stays the same for that name.</summary>
        public int Id(string name, bool create)
        {
            int id = Id("Id", name);
            if (id != 0 || !create) return id;
            lock (this) { id = Id("Id", name); if (id == 0) Add("Id", name, id = nextSynthetic++); }
            return id;
        }
        public string IdName(int id) => Name("Id", id);

        private readonly Dictionary<string, XElement> layouts = new Dictionary<string, XElement>();
        /// <summary>The parsed layout file (read once; the elements are only read).</summary>
        public XElement Layout(string file)
        {
            lock (layouts) { if (!layouts.TryGetValue(file, out var e)) layouts[file] = e = XDocument.Load(file).Root; return e; }
        }

        public string LayoutFile(int id)
        {
            var name = Name("Layout", id);
            var layoutDir = Path.Combine(dir, "layout");
            if (name == null || !Directory.Exists(layoutDir)) return null;
            return Directory.GetFiles(layoutDir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        private string Value(string kind, string name)
        {
            for (int i = 0; i < 10 && values.TryGetValue(kind + "/" + name, out var v); i++)
            {
                v = v.Trim();
                if (!v.StartsWith("@")) return v;
                name = v.Substring(v.IndexOf('/') + 1);
                kind = v.Substring(1, v.IndexOf('/') - 1);
            }
            return null;
        }

        public string StringValue(string name) => Value("string", name);
        public Android.Graphics.Color Color(int id)
        {
            var v = Value("color", Name("Color", id) ?? "");
            // Android's Resources throws Resources.NotFoundException for a colour it cannot find.
            // This stub returns Transparent instead.
            return v != null ? Android.Graphics.Color.ParseColor(v) : Android.Graphics.Color.Transparent;
        }
        /// <summary>
        /// Android's Resources throws Resources.NotFoundException for a dimension it cannot find.
        /// This stub returns 0 instead.
        /// </summary>
        public float Dimension(int id) => ToPixels(Value("dimen", Name("Dimension", id) ?? "") ?? "0");

        public float ToPixels(string value)
        {
            if (value.StartsWith("@dimen/")) value = Value("dimen", value.Substring(7)) ?? "0";
            var m = System.Text.RegularExpressions.Regex.Match(value, @"^\s*(-?[\d.]+)\s*([a-z]*)");
            if (!m.Success) return 0;
            float n = float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            var dm = Android.Content.Res.Resources.System.DisplayMetrics;
            // Only dp, dip and sp are scaled. Android also converts pt, in and mm using the
            // display's density, but here those units, like px, are returned as plain numbers.
            return m.Groups[2].Value switch { "dp" or "dip" => n * dm.Density, "sp" => n * dm.ScaledDensity, _ => n };
        }

        public int Identifier(string name, string defType, string defPackage)
        {
            // Android's GetIdentifier resolves names in the android package to framework resource
            // ids. This stub always returns 0 for them.
            if (defPackage == "android") return 0;
            var kind = defType switch { "dimen" => "Dimension", "anim" => "Animation", "attr" => "Attribute", _ => char.ToUpperInvariant(defType[0]) + defType.Substring(1) };
            return Id(kind, name);
        }
    }
}
