// Stand-in of the Android host: Android.Widget (text, buttons, images, layouts, lists, tabs, pickers, toasts)
// and the support library's ViewPager/PagerAdapter/NestedScrollView. Widgets keep state and raise events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }
    public enum LayoutRules
    {
        AlignRight = 7, AlignBottom = 8, AlignParentRight = 11, CenterHorizontal = 14, CenterVertical = 15,
    }

    public class TextView : View
    {
        private string text = "";
        private IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }

        /// <summary>Setting the text applies the length filters and raises TextChanged and AfterTextChanged, as a typed text does.</summary>
        public string Text
        {
            get => text;
            set
            {
                string s = value ?? "";
                foreach (var f in filters.OfType<InputFilterLengthFilter>()) if (s.Length > f.Max) s = s.Substring(0, f.Max);
                text = s;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public virtual GravityFlags Gravity { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public ColorStateList TextColors => new ColorStateList(CurrentTextColor);
        public Typeface Typeface { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public virtual void SetTextColor(Color color) { CurrentTextColor = color; }
        public virtual void SetTextColor(ColorStateList colors) { CurrentTextColor = new Color(colors.DefaultColor); }
        /// <summary>
        /// The style argument is ignored in this stub, unlike Android, which applies the bold or
        /// italic style to the text.
        /// </summary>
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        /// <summary>
        /// SetLines, SetMaxLines, SetMaxWidth and SetSingleLine do nothing in this stub, unlike
        /// Android, where they limit the text's lines or width.
        /// </summary>
        public virtual void SetLines(int lines) { }
        public virtual void SetMaxLines(int maxLines) { }
        public virtual void SetMaxWidth(int maxpixels) { }
        public void SetSingleLine() { }
        public virtual void SetFilters(IInputFilter[] filters) { this.filters = filters ?? new IInputFilter[0]; }
        /// <summary>
        /// Does nothing in this stub, unlike Android, which draws the given drawables around the
        /// text.
        /// </summary>
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) { }
        public override string ToString() => text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        /// <summary>
        /// Does nothing in this stub, unlike Android, which moves the cursor and throws on an index
        /// outside the text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;
        protected CompoundButton(Context context) : base(context) { }

        /// <summary>Setting a new value raises CheckedChange; a click toggles it first, as on the device.</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                OnCheckedChanged();
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
            }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal virtual void OnCheckedChanged() { }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }

        public class CheckedChangeEventArgs : EventArgs { }
    }

    public class ToggleButton : CompoundButton
    {
        private string textOn, textOff;
        public ToggleButton(Context context) : base(context) { }
        public string TextOn { get => textOn; set { textOn = value; OnCheckedChanged(); } }
        public string TextOff { get => textOff; set { textOff = value; OnCheckedChanged(); } }
        internal override void OnCheckedChanged() { var t = Checked ? textOn : textOff; if (t != null) Text = t; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Bitmap Bitmap { get; private set; }
        public virtual void SetImageBitmap(Bitmap bm) { Bitmap = bm; }
        /// <summary>
        /// No picture is loaded in this stub: the resource id is ignored and Bitmap becomes null,
        /// while Android shows the resource's drawable.
        /// </summary>
        public virtual void SetImageResource(int resId) { Bitmap = null; }
        public void SetImageDrawable(Drawable drawable) { Bitmap = null; }
        /// <summary>
        /// Scale type, view bounds and colour filters have no effect in this stub, unlike Android,
        /// where they change how the image is drawn.
        /// </summary>
        public virtual void SetScaleType(ScaleType scaleType) { }
        public virtual void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(ColorFilter cf) { }
        public void ClearColorFilter() { }

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public virtual Orientation Orientation { get; set; }
        public virtual void SetGravity(GravityFlags gravity) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Rules are not recorded in this stub, unlike Android, where RelativeLayout positions
            /// children by them.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int subject) { }
            public void RemoveRule(LayoutRules verb) { }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        /// <summary>
        /// Jumps straight to the position in this stub, with no animation, unlike Android.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    public class TimePicker : FrameLayout
    {
        private int hour = DateTime.Now.Hour, minute = DateTime.Now.Minute;
        public TimePicker(Context context) : base(context) { }

        public Java.Lang.Integer CurrentHour { get => Java.Lang.Integer.ValueOf(hour); set => Hour = (int)value; }
        public Java.Lang.Integer CurrentMinute { get => Java.Lang.Integer.ValueOf(minute); set => Minute = (int)value; }
        public int Hour { get => hour; set { hour = value; Changed(); } }
        public int Minute { get => minute; set { minute = value; Changed(); } }
        /// <summary>
        /// Ignored in this stub, unlike Android, which switches the picker between 12-hour and
        /// 24-hour display.
        /// </summary>
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) { }
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        private void Changed() => TimeChanged?.Invoke(this, new TimeChangedEventArgs());

        public interface IOnTimeChangedListener : IJavaObject { }

        public class TimeChangedEventArgs : EventArgs { }
    }

    public class DatePicker : FrameLayout
    {
        private DateTime date = DateTime.Today;
        public DatePicker(Context context) : base(context) { }
        public DateTime DateTime { get => date; set { date = value.Date; DateChanged?.Invoke(this, new DateChangedEventArgs()); } }
        /// <summary>
        /// MinDate and MaxDate are only stored here; Android keeps the picker's date within them.
        /// </summary>
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public event EventHandler<DateChangedEventArgs> DateChanged;

        public class DateChangedEventArgs : EventArgs { }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context) { }
        public int TabCount => ChildCount;
    }

    /// <summary>Tabs with an indicator each; the current tab's content (an activity started through the
    /// LocalActivityManager given to Setup, or a view) is the only child of the tabcontent frame.</summary>
    public class TabHost : FrameLayout
    {
        private readonly List<TabSpec> tabs = new List<TabSpec>();
        private LocalActivityManager activityManager;
        private int current = -1;

        public TabHost(Context context) : base(context) { }

        public TabWidget TabWidget => FindViewById<TabWidget>(Android.Resource.Id.Tabs);
        public FrameLayout TabContentView => FindViewById<FrameLayout>(Android.Resource.Id.Tabcontent);
        public event EventHandler<TabChangeEventArgs> TabChanged;
        public string CurrentTabTag => current >= 0 ? tabs[current].Tag : null;
        public View CurrentView { get; private set; }

        public void Setup(LocalActivityManager activityGroup) { activityManager = activityGroup; }
        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        public void AddTab(TabSpec tabSpec)
        {
            var indicator = tabSpec.Indicator ?? new TextView(Context);
            int index = tabs.Count;
            indicator.ClickFallback = () => CurrentTab = index;
            TabWidget.AddView(indicator);
            tabs.Add(tabSpec);
            if (current == -1) CurrentTab = 0;
        }

        public void ClearAllTabs()
        {
            TabWidget.RemoveAllViews();
            TabContentView.RemoveAllViews();
            tabs.Clear();
            current = -1;
            CurrentView = null;
        }

        public void SetCurrentTabByTag(string tag)
        {
            int i = tabs.FindIndex(t => t.Tag == tag);
            if (i >= 0) CurrentTab = i;
        }

        public int CurrentTab
        {
            get => current;
            set
            {
                if (value < 0 || value >= tabs.Count || value == current) return;
                current = value;
                var spec = tabs[value];
                CurrentView = spec.ContentIntent != null ? activityManager?.StartActivity(spec.Tag, spec.ContentIntent)?.DecorView : null;
                TabContentView.RemoveAllViews();
                if (CurrentView != null) TabContentView.AddView(CurrentView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
                for (int i = 0; i < TabWidget.ChildCount; i++) TabWidget.GetChildAt(i).Selected = i == value;
                TabChanged?.Invoke(this, new TabChangeEventArgs());
            }
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) { Tag = tag; }
            public string Tag { get; }
            internal View Indicator;
            internal Intent ContentIntent;
            public TabSpec SetIndicator(View view) { Indicator = view; return this; }
            public TabSpec SetContent(Intent intent) { ContentIntent = intent; return this; }
        }

        public class TabChangeEventArgs : EventArgs { }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        /// <summary>Raised by NotifyDataSetChanged; the list showing the adapter rebuilds its rows.</summary>
        internal event Action Changed;
        public abstract int Count { get; }
        public virtual Java.Lang.Object GetItem(int position) => null;
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public int FirstVisiblePosition { get; protected set; }
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(position));
            return true;
        }
        /// <summary>A long press on a row (stand-in helper: Android does it from the touch handling).</summary>
        public bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, position);
            ItemLongClick(this, e);
            return e.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, int position) { Handled = handled; Position = position; }
            public bool Handled { get; set; }
            public int Position { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        public abstract T Adapter { get; set; }
        public abstract void SetSelection(int position);
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
    }

    /// <summary>Makes every row of its adapter (headers first) as its children: child i is position i.</summary>
    public class ListView : AbsListView
    {
        private IListAdapter adapter;
        private readonly List<View> headers = new List<View>();

        public ListView(Context context) : base(context) { }

        public override IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old) old.Changed -= Populate;
                adapter = value;
                if (adapter is BaseAdapter b) b.Changed += Populate;
                Populate();
            }
        }
        public int HeaderViewsCount => headers.Count;
        public int DividerHeight { get; set; }
        public virtual void AddHeaderView(View v) { headers.Add(v); Populate(); }
        public override void SetSelection(int position) { FirstVisiblePosition = Math.Max(0, Math.Min(position, ChildCount - 1)); }
        public void SetSelectionFromTop(int position, int y) => SetSelection(position);

        private void Populate()
        {
            RemoveAllViews();
            foreach (var h in headers) AddView(h);
            int count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                // Every row is built with a null convertView in this stub, so adapters never reuse
                // a row here, unlike Android, which builds only the visible rows and passes old
                // rows back for reuse.
                var row = adapter.GetView(i, null, this);
                if (row != null) AddView(row);
            }
            if (FirstVisiblePosition >= ChildCount) FirstVisiblePosition = 0;
        }
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text) { Text = text; }
        public string Text { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidHost.AddToast(Text);
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView : Android.Widget.FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((Android.Views.View)container, position);
        public virtual Java.Lang.Object InstantiateItem(Android.Views.View container, int position) => throw new NotSupportedException("PagerAdapter.InstantiateItem is not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((Android.Views.View)container, position, @object);
        public virtual void DestroyItem(Android.Views.View container, int position, Java.Lang.Object @object) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual float GetPageWidth(int position) => 1f;
    }

    /// <summary>Asks its adapter for every page at once (the adapter adds each page's view as a child, in page order).</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private readonly List<Java.Lang.Object> pages = new List<Java.Lang.Object>();
        private int currentItem;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int PageMargin { get; set; }
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) DestroyPages();
                adapter = value;
                currentItem = 0;
                if (adapter != null) Populate();
            }
        }

        public int CurrentItem { get => currentItem; set => SetCurrentItem(value, true); }

        /// <summary>
        /// The smoothScroll argument is ignored in this stub; the page changes at once.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null) return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != currentItem;
            currentItem = item;
            if (item >= 0 && item < pages.Count) adapter.SetPrimaryItem(this, item, pages[item]);
            if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        /// <summary>The view of the page at position (a child the adapter reports as its object).</summary>
        public Android.Views.View GetPageView(int position)
        {
            if (adapter == null || position < 0 || position >= pages.Count) return null;
            for (int i = 0; i < ChildCount; i++) if (adapter.IsViewFromObject(GetChildAt(i), pages[position])) return GetChildAt(i);
            return null;
        }

        private void DestroyPages()
        {
            for (int i = pages.Count - 1; i >= 0; i--) adapter.DestroyItem(this, i, pages[i]);
            pages.Clear();
        }

        private void Populate()
        {
            for (int i = 0; i < adapter.Count; i++) pages.Add(adapter.InstantiateItem(this, i));
            if (pages.Count > 0) adapter.SetPrimaryItem(this, currentItem, pages[currentItem]);
        }

        /// <summary>
        /// Touches are never handled here, so pages can't be swiped in this stub, unlike Android.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public override bool OnTouchEvent(MotionEvent e) => false;

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}
