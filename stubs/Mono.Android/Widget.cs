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
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15,
    }

    public class TextView : View
    {
        private string text = "";
        private IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting the text applies the length filters and raises TextChanged and AfterTextChanged, as a typed text does.</summary>
        public string Text
        {
            get => text;
            set
            {
                string old = text, s = value ?? "";
                foreach (var f in filters.OfType<InputFilterLengthFilter>()) if (s.Length > f.Max) s = s.Substring(0, f.Max);
                text = s;
                TextChanged?.Invoke(this, new TextChangedEventArgs(s, 0, old.Length, s.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(s));
            }
        }
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public virtual GravityFlags Gravity { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public ColorStateList TextColors => new ColorStateList(CurrentTextColor);
        public Typeface Typeface { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public int MaxWidth { get; private set; } = int.MaxValue;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public virtual void SetTextColor(Color color) { CurrentTextColor = color; }
        public virtual void SetTextColor(ColorStateList colors) { CurrentTextColor = new Color(colors.DefaultColor); }
        public void SetTextSize(ComplexUnitType unit, float size) { TextSize = size; }
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        public virtual void SetLines(int lines) { MaxLines = lines; }
        public virtual void SetMaxLines(int maxLines) { MaxLines = maxLines; }
        public virtual void SetMaxWidth(int maxpixels) { MaxWidth = maxpixels; }
        public void SetSingleLine() { MaxLines = 1; }
        public virtual void SetFilters(IInputFilter[] filters) { this.filters = filters ?? new IInputFilter[0]; }
        public virtual IInputFilter[] GetFilters() => filters;
        public virtual void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) { }
        public override string ToString() => text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public InputTypes InputType { get; set; }
        public void SetSelection(int index) { SelectionStart = SelectionEnd = index; }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting a new value raises CheckedChange; a click toggles it first, as on the device.</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                OnCheckedChanged();
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal virtual void OnCheckedChanged() { }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class ToggleButton : CompoundButton
    {
        private string textOn, textOff;
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string TextOn { get => textOn; set { textOn = value; OnCheckedChanged(); } }
        public string TextOff { get => textOff; set { textOff = value; OnCheckedChanged(); } }
        internal override void OnCheckedChanged() { var t = Checked ? textOn : textOff; if (t != null) Text = t; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Drawable Drawable { get; private set; }
        public Bitmap Bitmap { get; private set; }
        internal int ImageResource;
        public ColorFilter ColorFilter { get; private set; }
        public virtual void SetImageBitmap(Bitmap bm) { Bitmap = bm; ImageResource = 0; Drawable = null; }
        public virtual void SetImageResource(int resId) { ImageResource = resId; Bitmap = null; Drawable = new ResourceDrawable(resId); }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; Bitmap = null; ImageResource = 0; }
        public virtual void SetScaleType(ScaleType scaleType) { ScaleTypeValue = scaleType; }
        public ScaleType GetScaleType() => ScaleTypeValue;
        private ScaleType ScaleTypeValue = ScaleType.FitCenter;
        public virtual void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetColorFilter(Color color) { ColorFilter = new PorterDuffColorFilter(color, PorterDuff.Mode.SrcAtop); }
        public void SetColorFilter(ColorFilter cf) { ColorFilter = cf; }
        public void ClearColorFilter() { ColorFilter = null; }

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public virtual void SetGravity(GravityFlags gravity) { Gravity = gravity; }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            private readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) { rules[verb] = -1; }
            public void AddRule(LayoutRules verb, int subject) { rules[verb] = subject; }
            public void RemoveRule(LayoutRules verb) { rules.Remove(verb); }
            public int[] GetRules() => Enumerable.Range(0, 16).Select(i => rules.TryGetValue((LayoutRules)i, out var v) ? v : 0).ToArray();
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }

    public class TimePicker : FrameLayout
    {
        private int hour = DateTime.Now.Hour, minute = DateTime.Now.Minute;
        private IOnTimeChangedListener listener;
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Java.Lang.Integer CurrentHour { get => Java.Lang.Integer.ValueOf(hour); set => Hour = (int)value; }
        public Java.Lang.Integer CurrentMinute { get => Java.Lang.Integer.ValueOf(minute); set => Minute = (int)value; }
        public int Hour { get => hour; set { hour = value; Changed(); } }
        public int Minute { get => minute; set { minute = value; Changed(); } }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) { Is24HourView = (bool)is24HourView; }
        public void SetOnTimeChangedListener(IOnTimeChangedListener onTimeChangedListener) { listener = onTimeChangedListener; }
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        private void Changed()
        {
            listener?.OnTimeChanged(this, hour, minute);
            TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute));
        }

        public interface IOnTimeChangedListener : IJavaObject
        {
            void OnTimeChanged(TimePicker view, int hourOfDay, int minute);
        }

        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class DatePicker : FrameLayout
    {
        private DateTime date = DateTime.Today;
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DateTime DateTime { get => date; set { date = value.Date; DateChanged?.Invoke(this, new DateChangedEventArgs(date.Year, date.Month - 1, date.Day)); } }
        public long MinDate { get; set; }
        public long MaxDate { get; set; }
        public int Year => date.Year;
        public int Month => date.Month - 1;
        public int DayOfMonth => date.Day;
        public void UpdateDate(int year, int month, int dayOfMonth) { DateTime = new DateTime(year, month + 1, dayOfMonth); }
        public event EventHandler<DateChangedEventArgs> DateChanged;

        public class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context) { }
        public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int TabCount => ChildCount;
        public View GetChildTabViewAt(int index) => GetChildAt(index);
    }

    /// <summary>Tabs with an indicator each; the current tab's content (an activity started through the
    /// LocalActivityManager given to Setup, or a view) is the only child of the tabcontent frame.</summary>
    public class TabHost : FrameLayout
    {
        private readonly List<TabSpec> tabs = new List<TabSpec>();
        private LocalActivityManager activityManager;
        private int current = -1;

        public TabHost(Context context) : base(context) { }
        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TabWidget TabWidget => FindViewById<TabWidget>(Android.Resource.Id.Tabs);
        public FrameLayout TabContentView => FindViewById<FrameLayout>(Android.Resource.Id.Tabcontent);
        public event EventHandler<TabChangeEventArgs> TabChanged;
        public string CurrentTabTag => current >= 0 ? tabs[current].Tag : null;
        public View CurrentTabView => TabWidget?.GetChildAt(current);
        public View CurrentView { get; private set; }

        public void Setup() { }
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
                CurrentView = spec.ContentIntent != null
                    ? activityManager?.StartActivity(spec.Tag, spec.ContentIntent)?.DecorView
                    : FindViewById(spec.ContentViewId);
                TabContentView.RemoveAllViews();
                if (CurrentView != null) TabContentView.AddView(CurrentView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
                for (int i = 0; i < TabWidget.ChildCount; i++) TabWidget.GetChildAt(i).Selected = i == value;
                TabChanged?.Invoke(this, new TabChangeEventArgs(spec.Tag));
            }
        }

        public class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) { Tag = tag; }
            public string Tag { get; }
            internal View Indicator;
            internal Intent ContentIntent;
            internal int ContentViewId;
            public TabSpec SetIndicator(View view) { Indicator = view; return this; }
            public TabSpec SetIndicator(string label) { Indicator = new TextView(Application.Context) { Text = label }; return this; }
            public TabSpec SetContent(Intent intent) { ContentIntent = intent; return this; }
            public TabSpec SetContent(int viewId) { ContentViewId = viewId; return this; }
        }

        public class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId) { TabId = tabId; }
            public string TabId { get; }
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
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
        public virtual void NotifyDataSetInvalidated() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public int FirstVisiblePosition { get; protected set; }
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
        /// <summary>A long press on a row (stand-in helper: Android does it from the touch handling).</summary>
        public bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, e);
            return e.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public abstract T Adapter { get; set; }
        public abstract void SetSelection(int position);
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Makes every row of its adapter (headers first) as its children: child i is position i.</summary>
    public class ListView : AbsListView
    {
        private IListAdapter adapter;
        private readonly List<View> headers = new List<View>();

        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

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
        public void SmoothScrollToPosition(int position) => SetSelection(position);

        private void Populate()
        {
            RemoveAllViews();
            foreach (var h in headers) AddView(h);
            int count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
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
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() => AndroidHost.AddToast(Text);
        public void Cancel() { }
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView : Android.Widget.FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        /// <summary>Raised by NotifyDataSetChanged; the pager showing the adapter makes its pages again.</summary>
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((Android.Views.View)container, position);
        public virtual Java.Lang.Object InstantiateItem(Android.Views.View container, int position) => throw new NotSupportedException("PagerAdapter.InstantiateItem is not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((Android.Views.View)container, position, @object);
        public virtual void DestroyItem(Android.Views.View container, int position, Java.Lang.Object @object) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual float GetPageWidth(int position) => 1f;
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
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
        public int OffscreenPageLimit { get; set; } = 1;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) { adapter.Changed -= Populate; DestroyPages(); }
                adapter = value;
                currentItem = 0;
                if (adapter != null) { adapter.Changed += Populate; Populate(); }
            }
        }

        public int CurrentItem { get => currentItem; set => SetCurrentItem(value, true); }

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
            if (pages.Count == adapter.Count && pages.All(p => adapter.GetItemPosition(p) == PagerAdapter.PositionUnchanged)) return;
            DestroyPages();
            for (int i = 0; i < adapter.Count; i++) pages.Add(adapter.InstantiateItem(this, i));
            if (currentItem >= pages.Count) currentItem = Math.Max(0, pages.Count - 1);
            if (pages.Count > 0) adapter.SetPrimaryItem(this, currentItem, pages[currentItem]);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public override bool OnTouchEvent(MotionEvent e) => false;

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}
