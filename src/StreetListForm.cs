/*
 * Shows the streets of the active city, loaded once from the database and sorted by name, and
 * narrows the shown rows on each change of the search text. streetList keeps the full sorted set
 * and searchList the rows now shown. UpdateList rebuilds the adapter from searchList every time,
 * so a tapped row's position is looked up in searchList. A tap hands the street back to the
 * calling screen with Ok; the back button or key returns Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// Streets of the active city with a search field (the list narrows from the first typed
    /// letter). Picking a street returns paramStreetId, paramStreetName and ResultFromActivity
    /// "StreetList".
    /// </summary>
    [Activity(Label = "Улицы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StreetListForm : Activity
    {
        private ListView lvStreet;
        private TextView lblEmptyList;
        /// <summary>
        /// Both lists start empty, so typing or a tap before the load finishes finds no rows
        /// instead of a null list.
        /// </summary>
        private List<Street> streetList = new List<Street>();
        private List<Street> searchList = new List<Street>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.StreetListForm);
            // Toasts shown without a context land on this screen.
            Util.UtilContext = this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnStreetListBack);
            EditText eSearch = FindViewById<EditText>(Resource.Id.eStreetListSearch);
            lvStreet = FindViewById<ListView>(Resource.Id.lvStreetList);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblStreetListEmpty);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(eSearch, lblEmptyList);

            btnBack.Text = UtilShared.ToUpper(AppSettings.CityName ?? string.Empty, AppConfig.CaptionTextUpper);
            eSearch.Hint = AppLocalization.StreetListForm.eSearchHint;
            lblEmptyList.Text = AppLocalization.StreetListForm.lblEmptyList;

            btnBack.Click += (s, e) => OnBackPressed();
            eSearch.TextChanged += (s, e) => UpdateList(eSearch.Text);
            // e.Position counts rows of the current adapter, which UpdateList builds from
            // searchList, not from the full streetList.
            lvStreet.ItemClick += (s, e) => SelectStreet(searchList[e.Position]);

            // The method is async void, so OnCreate returns before the streets arrive and the list
            // stays empty until they do.
            LoadStreetListAsync();
        }

        private async void LoadStreetListAsync()
        {
            // Sorting once here keeps every filtered list alphabetical, because Where keeps the
            // source order.
            streetList = (await DatabaseHelper.GetStreetListByCityAsync(AppSettings.CityId)).OrderBy(x => x.Name).ToList();
            UpdateList(null);
        }

        private void UpdateList(string text)
        {
            // Blank or whitespace-only text shows every street; otherwise the match is a
            // case-insensitive substring of the trimmed text, so " park " finds "Central Park".
            // Streets without a name drop out only while filtering.
            searchList = UtilShared.IsNull(text?.Trim()) ? streetList
                : streetList.Where(x => x.Name != null && x.Name.ToLower().Contains(text.Trim().ToLower())).ToList();
            lvStreet.Adapter = new TerminalListForm.TextListAdapter(this, searchList.Select(x => x.Name).ToList());
            lblEmptyList.SetVisible(searchList.Count == 0, true);
        }

        private void SelectStreet(Street street)
        {
            Util.HideKeyboard(this);
            Intent intent = new Intent();
            intent.PutExtra("ResultFromActivity", "StreetList");
            intent.PutExtra("paramStreetId", street.Id.ToString());
            intent.PutExtra("paramStreetName", street.Name);
            SetResult(Result.Ok, intent);
            Finish();
        }

        public override void OnBackPressed()
        {
            Util.HideKeyboard(this);
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
