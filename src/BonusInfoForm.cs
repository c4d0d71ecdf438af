/*
 * Shows the customer's bonus transactions. OnCreate sets up the screen and starts
 * LoadTransactionListAsync. That method fetches the list for AppSettings.BonusSystem.CustomerId
 * and turns it into wallet blocks for BonusTransactionListAdapter. A failed fetch shows a
 * server-error toast and proceeds as an empty list; an empty result shows the empty label without
 * a toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;

namespace DeliveryMobile
{
    /// <summary>
    /// The bonus operations of the customer from the server, newest first, grouped by wallet: the
    /// first row of a wallet carries its name and totals (BonusTransactionListAdapter).
    /// </summary>
    [Activity(Label = "Бонусы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BonusInfoForm : Activity
    {
        private ListView lvTransaction;
        private TextView lblEmptyList;
        private ImageView pbBusy;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.BonusInfoForm);
            Util.UtilContext = this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnBonusInfoBack);
            lvTransaction = FindViewById<ListView>(Resource.Id.lvBonusInfo);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblBonusInfoEmpty);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBonusInfoBusy);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);

            btnBack.Text = UtilShared.ToUpper(AppLocalization.BonusInfoForm.lblTitle, AppConfig.CaptionTextUpper);
            lblEmptyList.Text = AppLocalization.BonusInfoForm.lblEmptyTransactionList;
            // Hidden until the load has decided whether anything is there.
            lblEmptyList.SetHidden();
            btnBack.Click += (s, e) => OnBackPressed();

            LoadTransactionListAsync();
        }

        /// <summary>
        /// Started from OnCreate without waiting; after the await it continues on the UI thread,
        /// where it updates the views.
        /// </summary>
        private async void LoadTransactionListAsync()
        {
            pbBusy.StartProgressBar();

            List<BonusTransaction> list = null;
            try
            {
                list = await ApiDeliveryWorker.Bonus.GetTransactionListAsync(AppSettings.BonusSystem.CustomerId);
            }
            catch
            {
                // Any exception is handled like a null result.
                list = null;
            }
            finally
            {
                // The spinner stops on success and on failure.
                pbBusy.StopProgressBar();
            }

            if (list == null)
            {
                Util.ToastShow(AppLocalization.Common.ServerError, ToastLength.Short, this);
                list = new List<BonusTransaction>();
            }

            // Only the first row of each wallet keeps the wallet name, with the wallet's totals.
            List<BonusTransaction> rowList = new List<BonusTransaction>();
            // Rows are sorted newest first before grouping, and GroupBy keeps first-seen order, so
            // the wallet with the newest operation comes first and each wallet's rows stay newest
            // first.
            foreach (var wallet in list.OrderByDescending(x => x.Date).GroupBy(x => x.WalletName))
            {
                List<BonusTransaction> items = wallet.ToList();
                // Wallet operations +100, −30 and +20 put 120 and −30 on its newest row.
                items[0].FooterSumInc = items.Where(x => x.Sum > 0).Sum(x => x.Sum);
                items[0].FooterSumDec = items.Where(x => x.Sum < 0).Sum(x => x.Sum);
                // These fetched objects are changed in place; a null name marks a row that is not
                // a wallet's first.
                items.Skip(1).ToList().ForEach(x => x.WalletName = null);
                rowList.AddRange(items);
            }

            lvTransaction.Adapter = new BonusTransactionListAdapter(this, rowList);
            lblEmptyList.SetVisible(rowList.Count == 0, true);
        }
    }
}
