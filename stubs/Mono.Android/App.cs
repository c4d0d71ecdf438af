// Stand-in of the Android host: Android.App (Application, Activity and its life cycle, ActivityGroup with
// LocalActivityManager, TabActivity, fragments and dialogs, the attributes). The host's work is in Host.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }
    public enum DialogFragmentStyle { Normal = 0 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public abstract class ActionBar : Java.Lang.Object { }

    public class Application : ContextWrapper
    {
        public Application() { }
        /// <summary>
        /// Both arguments are ignored here; in Xamarin.Android this constructor wraps an existing
        /// Java object with the given handle ownership.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
        /// <summary>The application object (set by AndroidHost.Start before OnCreate).</summary>
        public static Context Context { get; internal set; }
        public virtual void OnCreate() { }
    }

    public class ActivityOptions : Java.Lang.Object
    {
        private readonly int enterResId, exitResId;
        private ActivityOptions(int enter, int exit) { enterResId = enter; exitResId = exit; }
        public static ActivityOptions MakeCustomAnimation(Context context, int enterResId, int exitResId) => new ActivityOptions(enterResId, exitResId);
        public Bundle ToBundle()
        {
            var b = new Bundle();
            b.PutInt("android:activity.animEnterRes", enterResId);
            b.PutInt("android:activity.animExitRes", exitResId);
            return b;
        }
    }

    public class Activity : ContextThemeWrapper
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Resumed, Stopped;

        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        public virtual Intent Intent { get; set; }
        /// <summary>The ActivityGroup/TabActivity hosting this activity as embedded content, else null.</summary>
        public Activity Parent { get; internal set; }
        public Application Application => Application.Context as Application;
        public Window Window { get; }
        public virtual FragmentManager FragmentManager { get; }
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => keyCode == Keycode.Back;
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            OnBackPressed();
            return true;
        }

        // The host drives the life cycle through these.
        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformResume() { if (Resumed || IsDestroyed) return; Resumed = true; Stopped = false; OnResume(); }
        internal void PerformPause() { if (!Resumed) return; Resumed = false; OnPause(); }
        internal void PerformStop() { if (Stopped || IsDestroyed) return; Stopped = true; OnStop(); }
        internal void PerformDestroy() { if (IsDestroyed) return; IsDestroyed = true; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>An embedded activity asks its parent (FinishFromChild, which finishes the parent by default).</summary>
        public virtual void Finish()
        {
            if (Parent != null) Parent.FinishFromChild(this);
            else AndroidHost.Finish(this);
        }
        public virtual void FinishFromChild(Activity child) => Finish();
        public virtual void FinishActivityFromChild(Activity child, int requestCode) { }
        /// <summary>
        /// Does nothing here, so requested animations never show; on Android it sets the animation
        /// for the next activity transition.
        /// </summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }

        public virtual void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }
        public virtual void SetContentView(int layoutResID)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, decor, true);
        }
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivityFrom(this, intent, requestCode);
        /// <summary>
        /// The options bundle is dropped, so custom animations from ActivityOptions have no effect
        /// here, unlike Android, which applies them.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options) => StartActivityForResult(intent, requestCode);
        public void RunOnUiThread(Action action) { if (AndroidHost.IsUiThread) action(); else AndroidHost.Post(action); }
        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
    }

    public class ActivityGroup : Activity
    {
        public ActivityGroup() { LocalActivityManager = new LocalActivityManager(this, true); }
        public LocalActivityManager LocalActivityManager { get; }
        protected override void OnResume() { base.OnResume(); LocalActivityManager.DispatchResume(); }
        protected override void OnPause() { base.OnPause(); LocalActivityManager.DispatchPause(IsFinishing); }
        protected override void OnStop() { base.OnStop(); LocalActivityManager.DispatchStop(); }
        protected override void OnDestroy() { base.OnDestroy(); LocalActivityManager.DispatchDestroy(IsFinishing); }
    }

    public class TabActivity : ActivityGroup
    {
        /// <summary>
        /// Gives null here when the content view holds no view with the tabhost id; Android's
        /// TabActivity first sets a default tab layout so that a TabHost exists.
        /// </summary>
        public TabHost TabHost => FindViewById<TabHost>(Android.Resource.Id.Tabhost);
    }

    /// <summary>Runs activities embedded in a parent (ActivityGroup): one is current; its Window's DecorView is the content the parent shows.</summary>
    public class LocalActivityManager : Java.Lang.Object
    {
        private readonly Activity parent;
        private readonly List<(string Id, Activity Activity)> activities = new List<(string, Activity)>();

        /// <summary>
        /// singleMode is ignored: StartActivity below always pauses the previous current activity
        /// when another becomes current, which Android does only in single mode.
        /// </summary>
        public LocalActivityManager(Activity parent, bool singleMode) { this.parent = parent; }
        public Activity CurrentActivity { get; private set; }
        public Activity GetActivity(string id) => activities.FirstOrDefault(a => a.Id == id).Activity;

        public Window StartActivity(string id, Intent intent)
        {
            var type = AndroidHost.ResolveActivity(intent) ?? throw new ActivityNotFoundException("No activity for " + intent);
            var act = GetActivity(id);
            if (act != null)
            {
                bool sameComponent = act.GetType() == type;
                if (sameComponent && intent.Flags.HasFlag(ActivityFlags.SingleTop)) act.PerformNewIntent(intent);
                else if (!(sameComponent && !intent.Flags.HasFlag(ActivityFlags.ClearTop) && AndroidHost.SameIntent(act.Intent, intent)))
                {
                    DestroyActivity(id, true);
                    act = null;
                }
            }
            if (CurrentActivity != null && CurrentActivity != act && parent.Resumed) CurrentActivity.PerformPause();
            if (act == null)
            {
                act = AndroidHost.CreateActivity(type, intent);
                act.Parent = parent;
                activities.Add((id, act));
                CurrentActivity = act;
                act.PerformCreate(null);
            }
            CurrentActivity = act;
            if (parent.Resumed) act.PerformResume();
            return act.Window;
        }

        public Window DestroyActivity(string id, bool finish)
        {
            var act = GetActivity(id);
            if (act == null) return null;
            activities.RemoveAll(a => a.Activity == act);
            if (finish) act.IsFinishing = true;
            act.PerformPause();
            act.PerformStop();
            act.PerformDestroy();
            if (CurrentActivity == act) CurrentActivity = null;
            return act.Window;
        }

        internal void DispatchResume() => CurrentActivity?.PerformResume();
        internal void DispatchPause(bool finishing) => CurrentActivity?.PerformPause();
        internal void DispatchStop() { foreach (var a in activities.ToArray()) a.Activity.PerformStop(); }
        internal void DispatchDestroy(bool finishing) { foreach (var a in activities.ToArray()) DestroyActivity(a.Id, finishing); }
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public View View { get; internal set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal Dialog(Context context) { Window = new Window(context); }
        public Window Window { get; }
        /// <summary>
        /// The flag is ignored here; on Android a touch outside the dialog then cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
    }

    /// <summary>Show makes the dialog (OnCreate, OnCreateView, OnActivityCreated, OnStart) on the UI thread and
    /// keeps it above the activity as AndroidHost.TopDialog until Dismiss.</summary>
    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        /// <summary>
        /// Style and theme are ignored here; Android uses them when it creates the dialog's window.
        /// </summary>
        public virtual void SetStyle(DialogFragmentStyle style, int theme) { }

        private int shows;

        /// <summary>
        /// The tag is ignored and the result is always 0; Android adds the fragment under the tag,
        /// commits the transaction and returns the commit's identifier.
        /// </summary>
        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            var activity = transaction.Manager.Activity;
            int show = ++shows;
            AndroidHost.Post(() =>
            {
                if (show != shows) return; // dismissed before it was shown
                Activity = activity;
                Dialog = new Dialog(activity);
                OnCreate(null);
                View = OnCreateView(LayoutInflater.From(activity), null, null);
                if (View != null) ((ViewGroup)Dialog.Window.DecorView).AddView(View);
                AndroidHost.ShowDialog(this);
                OnActivityCreated(null);
                OnStart();
                OnResume();
            });
            return 0;
        }

        public virtual void Dismiss()
        {
            shows++;
            if (AndroidHost.HideDialog(this)) { OnStop(); OnDestroy(); OnDismiss(Dialog); }
        }
        public virtual void OnDismiss(IDialogInterface dialog) { }
        public virtual void OnCancel(IDialogInterface dialog) { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Dictionary<int, Fragment> byId = new Dictionary<int, Fragment>();
        internal FragmentManager(Activity activity) { Activity = activity; }
        internal Activity Activity { get; }
        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public virtual Fragment FindFragmentById(int id) => byId.TryGetValue(id, out var f) ? f : null;
        internal void Add(int id, Fragment fragment) { fragment.Activity = Activity; byId[id] = fragment; }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal FragmentTransaction(FragmentManager manager) { Manager = manager; }
        internal FragmentManager Manager { get; }
    }
}
