/*
 * Lists the delivery points of the current region from the local database, each row showing name,
 * address and the opening hours for a requested date. paramOrderType picks the mode: 0 or more
 * limits the list to one department's points that allow orders and take that type, while a missing
 * value (-1) shows every point with an empty department id. terminalList and the adapter rows
 * share one order, so a tapped position indexes terminalList directly. Run as a child of another
 * activity, a tap opens the point's address in a maps app and Back is forwarded to the parent;
 * otherwise the point goes back to the caller. The nested TextListAdapter is also used by
 * StreetListForm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// List of the terminals (points) with their address and the opening hours for the date in
    /// paramDeliveryDate. Extras: paramCaption, paramIsSelfService, paramOrderType (only points
    /// that take this order type and allow orders), paramDepartmentId. Picking a point returns
    /// paramTerminal (JSON), paramOrderType and ResultFromActivity "TerminalList"; inside the
    /// about tab (a child screen) it opens the point on the map instead.
    /// </summary>
    [Activity(Label = "Где забрать", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TerminalListForm : Activity
    {
        /// <summary>
        /// Same order as the adapter rows built in OnCreate, so ItemClick positions index it.
        /// </summary>
        private List<DeliveryTerminal> terminalList;
        /// <summary>
        /// -1 when the extra is missing; it is echoed in the result only when it is 0 or more.
        /// </summary>
        private int orderType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TerminalListForm);
            // Inside a parent (tab host) screen, toasts without a context go to the parent.
            Util.UtilContext = Parent ?? this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnTerminalListBack);
            ListView lvTerminal = FindViewById<ListView>(Resource.Id.lvTerminalList);
            TextView lblEmptyList = FindViewById<TextView>(Resource.Id.lblTerminalListEmpty);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);

            btnBack.Text = UtilShared.ToUpper(Intent.GetStringExtra("paramCaption") ?? AppLocalization.TerminalListForm.btnBack, AppConfig.CaptionTextUpper);
            lblEmptyList.Text = AppLocalization.TerminalListForm.lblemptyList;
            btnBack.Click += (s, e) => OnBackPressed();

            orderType = Intent.GetIntExtra("paramOrderType", -1);
            // The date is parsed with en-US rules, so the caller must write it month first; a
            // missing or unreadable value falls back to the current time.
            if (!DateTime.TryParse(Intent.GetStringExtra("paramDeliveryDate"), CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out DateTime date))
            {
                date = DateTime.Now;
            }

            // Order pickers show the points of the chosen (or active) department that take the
            // order type; the about tab shows every point.
            Guid departmentId = Guid.Empty;
            if (orderType >= 0)
            {
                // Without the extra the active department is used; a string that is not a Guid
                // makes the Guid constructor throw a FormatException.
                departmentId = new Guid(Intent.GetStringExtra("paramDepartmentId") ?? AppSettings.DepartmentIdActive.ToString());
            }
            // With orderType below 0 every point passes; otherwise a point must not be
            // order-prohibited and must either have no OrderTypeList (read as taking every type)
            // or list the requested type.
            terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region, departmentId)
                .Where(t => orderType < 0 || (!t.IsOrderProhibited && (t.OrderTypeList == null || t.OrderTypeList.Contains((OrderTypeEnum)orderType))))
                .ToList();

            // Row texts are built once here, so the hours and work-break state are those at the
            // moment the screen opened.
            lvTerminal.Adapter = new TextListAdapter(this, terminalList.Select(t => GetTerminalText(t, date)).ToList());
            lvTerminal.ItemClick += (s, e) => SelectTerminal(terminalList[e.Position]);
            lblEmptyList.SetVisible(terminalList.Count == 0, true);
        }

        private static string GetTerminalText(DeliveryTerminal terminal, DateTime date)
        {
            string hours;
            var openingHour = terminal.OpeningHour(date);
            // An unexpired work break outranks the schedule; it is checked against the current
            // time, not the requested date.
            if (terminal.WorkBreakExpired.HasValue && terminal.WorkBreakExpired > DateTime.Now)
                hours = AppLocalization.TerminalListForm.WorkBreak;
            else if (openingHour == null)
                hours = string.Empty;
            else if (openingHour.Closed)
                hours = AppLocalization.TerminalListForm.Closed;
            else if (openingHour.AllDay)
                hours = AppLocalization.TerminalListForm.AllDay;
            else
                hours = $"{openingHour.From / 60:00}:{openingHour.From % 60:00} - {openingHour.To / 60:00}:{openingHour.To % 60:00}";

            // Empty parts are dropped, so a point without hours shows two lines and no trailing
            // newline.
            return string.Join("\n", new[] { terminal.Name, terminal.Address, hours }.Where(x => UtilShared.IsNotNull(x)));
        }

        private void SelectTerminal(DeliveryTerminal terminal)
        {
            // A child screen of the about tab has nobody to return to.
            if (Parent != null)
            {
                Util.OpenMapsApp(terminal.Address, Parent);
                return;
            }

            Intent intent = new Intent();
            intent.PutExtra("ResultFromActivity", "TerminalList");
            // The whole terminal goes back as JSON text, so the caller has to deserialize it into
            // the same type.
            intent.PutExtra("paramTerminal", UtilShared.Serialized(terminal));
            if (orderType >= 0)
            {
                intent.PutExtra("paramOrderType", orderType);
            }
            SetResult(Result.Ok, intent);
            CloseForm();
        }

        public override void OnBackPressed()
        {
            if (Parent != null)
            {
                // The parent (tab host) handles Back, so this child neither sets a result nor
                // finishes itself.
                Parent.OnBackPressed();
                return;
            }
            SetResult(Result.Canceled);
            CloseForm();
        }

        private void CloseForm()
        {
            Finish();
            // Finish comes first because OverridePendingTransition applies to the transition
            // started by the finish; the slide-down exit is used only when the caller asked for
            // the slide-from-down entry, and 0 means no enter animation.
            if (Intent.GetBooleanExtra("paramInAnimateSlideFromDown", false))
            {
                OverridePendingTransition(0, Resource.Animation.SlideToDown);
            }
        }

        /// <summary>
        /// Rows of plain text, one TextView each (also used by StreetListForm).
        /// </summary>
        public class TextListAdapter : BaseAdapter<string>
        {
            private readonly Activity context;
            /// <summary>
            /// The list reference is kept as passed, so the adapter shows whatever that list holds
            /// when it is read.
            /// </summary>
            private readonly List<string> items;

            public TextListAdapter(Activity context, List<string> items) : base()
            {
                this.context = context;
                this.items = items;
            }

            /// <summary>
            /// The row position doubles as the item id, since the strings carry no id of their own.
            /// </summary>
            public override long GetItemId(int position) => position;

            public override string this[int position] => items[position];

            public override int Count => items.Count;

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row already has padding, colour and font, so only a new TextView gets
                // them; the text is set on every call because recycled rows still hold an older
                // item's text.
                var view = convertView as TextView;
                if (view == null)
                {
                    view = new TextView(context);
                    // Padding values are raw pixels, not dp, so on-screen spacing varies with
                    // screen density.
                    view.SetPadding(32, 24, 32, 24);
                    view.SetTextColor(AppColor.FormText);
                    Util.SetTextFont(view);
                }
                view.Text = items[position];
                return view;
            }
        }
    }
}
