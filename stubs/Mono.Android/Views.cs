// Stand-in of the Android host: Android.Views (View, ViewGroup, LayoutInflater, Window, events and enums),
// Android.Views.Animations and Android.Views.InputMethods. Views keep their state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper { }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum DescendantFocusability { BeforeDescendants = 0x20000, BlockDescendants = 0x60000 }
    [Flags] public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }
    [Flags] public enum StatusBarVisibility { Visible = 0 }
    [Flags] public enum SystemUiFlags { LightStatusBar = 8192 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { TranslucentStatus = 0x04000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }
    public enum Keycode { Back = 4 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum MotionEventActions { Down = 0, Up = 1, Cancel = 3 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private MotionEvent() { }
        public MotionEventActions Action { get; }
    }

    public interface IViewParent : IJavaObject { }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.System;
        public virtual int Id { get; set; } = NoId;
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual float Alpha { get; set; } = 1;
        public virtual Drawable Background { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public int Top { get; set; }
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }
        public bool IsFocused { get; private set; }
        public virtual bool HasFocus => FindFocus() != null;
        /// <summary>
        /// Always null here, even for an attached view, unlike Android.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;
        /// <summary>Nothing is laid out: a fixed size is its own, MATCH_PARENT takes the parent's (the screen at the top), WRAP_CONTENT is 0.</summary>
        public int Width => Measure(LayoutParameters?.Width, v => v.Width, Resources.DisplayMetrics.WidthPixels);
        public int Height => Measure(LayoutParameters?.Height, v => v.Height, Resources.DisplayMetrics.HeightPixels);
        /// <summary>
        /// Padding and margins are not subtracted here, whereas Android's layout takes both off a
        /// MATCH_PARENT size.
        /// </summary>
        private int Measure(int? size, Func<View, int> parentSize, int screen)
            => size >= 0 ? size.Value : size == ViewGroup.LayoutParams.WrapContent ? 0 : Parent is View p ? parentSize(p) : screen;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        /// <summary>What a click does when the app has set no Click handler (a tab indicator selects its tab).</summary>
        internal Action ClickFallback;

        public virtual bool PerformClick()
        {
            // Unlike Android, the internal ClickFallback runs when there is no Click handler, and
            // the result is true whenever there was one to call.
            if (Click == null) { ClickFallback?.Invoke(); return ClickFallback != null; }
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public void SetOnTouchListener(IOnTouchListener listener) { }

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual View FindFocus() => IsFocused ? this : null;
        /// <summary>
        /// Always succeeds here: Visibility and the ancestors' DescendantFocusability are not
        /// checked, whereas Android refuses focus for hidden or blocked views and returns false.
        /// </summary>
        public bool RequestFocus()
        {
            View root = this;
            while (root.Parent is View p) root = p;
            var old = root.FindFocus();
            if (old == this) return true;
            old?.SetFocused(false);
            SetFocused(true);
            return true;
        }
        public virtual void ClearFocus() { if (IsFocused) SetFocused(false); }
        private void SetFocused(bool focused)
        {
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        public bool Post(Action action) { AndroidHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { AndroidHost.PostDelayed(action, delayMillis); return true; }

        public void ScrollTo(int x, int y)
        {
            int oldX = ScrollX, oldY = ScrollY;
            ScrollX = x; ScrollY = y;
            // This is called even when the position is unchanged, whereas Android's scrollTo calls
            // onScrollChanged only when x or y changes.
            OnScrollChanged(x, y, oldX, oldY);
        }
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }

        /// <summary>Nothing is measured: the measured size is the size of Width/Height.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public int MeasuredHeight => Height;
        public virtual void RequestLayout() { }
        public virtual void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        /// <summary>
        /// Any id is accepted here, and none throws Resources.NotFoundException. That includes 0,
        /// which Android treats as removing the background but which here still sets a drawable.
        /// </summary>
        public virtual void SetBackgroundResource(int resid) { Background = new ResourceDrawable(); }
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        public void StartAnimation(Animation animation) { }
        public void ClearAnimation() { }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public interface IOnTouchListener : IJavaObject { }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public int ChildCount => children.Count;
        public DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            // A child that already has a parent is moved here, whereas Android throws
            // IllegalStateException until removeView is called. An index past the end is appended
            // instead of throwing IndexOutOfBoundsException.
            if (child.Parent is ViewGroup old) old.RemoveView(child);
            child.LayoutParameters = @params;
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }
        public virtual void RemoveView(View view) { if (children.Remove(view)) view.Parent = null; }
        public virtual void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
        public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in children.ToArray()) { var v = c.FindViewTraversal(id); if (v != null) return v; }
            return null;
        }
        public override View FindFocus() => IsFocused ? this : children.Select(c => c.FindFocus()).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
    }

    /// <summary>An activity's or a dialog's window: DecorView holds the content; the rest is ignored.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new Android.Widget.FrameLayout(context); }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public void SetBackgroundDrawable(Drawable drawable) { }
        public virtual void SetBackgroundDrawableResource(int resId) { }
        public void SetGravity(GravityFlags gravity) { }
        public void SetStatusBarColor(Color color) { }
        public bool RequestFeature(WindowFeatures featureId) => true;
        public virtual void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
        public void AddFlags(WindowManagerFlags flags) { }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new Inflater(context);
        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot) => AndroidHost.Inflate(Context, resource, root, attachToRoot);
        private sealed class Inflater : LayoutInflater { public Inflater(Context context) : base(context) { } }
    }
}

namespace Android.Views.Animations
{
    /// <summary>Animations are accepted; nothing moves.</summary>
    public abstract class Animation : Java.Lang.Object
    {
        public virtual long Duration { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }

    public class AnimationUtils
    {
        private sealed class ResourceAnimation : Animation { }
        // Any id loads, known or not (ProductSearchForm.cs passes a literal attr id).
        public static Animation LoadAnimation(Context context, int id) => new ResourceAnimation();
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }

    /// <summary>There is no soft keyboard on the stand-in device; calls are accepted and do nothing.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}
