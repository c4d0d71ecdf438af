/*
 * Shows the stored orders, newest first, and keeps that list current. OnCreate builds the views,
 * subscribes to the shared sender's events and fills the list from DatabaseHelper, and each event
 * reloads the whole list on the UI thread. Clicking a row hands that order to the hosting
 * MenuActivityGroup. A push message passed as JSON in the extras is shown in a dialog, and
 * OnDestroy removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// My orders (child of MenuActivityGroup): the stored orders, newest first, with date, status
    /// and sum. An order opens HistoryForm. Extra paramMessage: a push message to show on top.
    /// </summary>
    [Activity(Label = "Мои заказы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HistoryListForm : Activity
    {
        private ListView lvHistory;
        private TextView lblEmptyList;
        /// <summary>
        /// UpdateList replaces this list and the adapter together, so a clicked position always
        /// indexes the list the rows were built from.
        /// </summary>
        private List<History> historyList = new List<History>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.HistoryListForm);
            Util.UtilContext = Parent ?? this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnHistoryListBack);
            lvHistory = FindViewById<ListView>(Resource.Id.lvHistoryList);
            lblEmptyList = FindViewById<TextView>(Resource.Id.lblHistoryListEmpty);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);

            btnBack.Text = UtilShared.ToUpper(AppLocalization.HistoryListForm.btnBack, AppConfig.CaptionTextUpper);
            lblEmptyList.Text = AppLocalization.HistoryListForm.lblEmptyList;

            btnBack.Click += (s, e) => (Parent as MenuActivityGroup)?.OnBackPressed();
            lvHistory.ItemClick += (s, e) => (Parent as MenuActivityGroup)?.ShowHistory(historyList[e.Position], null);

            SubscribeEvent();
            UpdateList();

            // The events are subscribed above before this refresh starts, so any update events it
            // raises reach this form.
            if (AppConfig.External.OrderListStatusUpdateAfterOpenForm)
            {
                AppDelegate.Sender?.UpdateAllOrderAsync(false);
            }

            Message message = null;
            try
            {
                // A missing extra becomes an empty string, which deserializes to null. Malformed
                // JSON is swallowed and also leaves message null, so no dialog appears in either
                // case.
                message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
            }
            if (message != null)
            {
                // Unlike in MessageListForm, the dialog is shown even when the message has no
                // link; its cancel text is then null.
                MessageListForm.ShowUrlDialog(Parent ?? this, message);
            }
        }

        private void UpdateList()
        {
            historyList = DatabaseHelper.GetHistoryList().OrderByDescending(x => x.DateSort).ToList();
            // Each row has three lines: the name with its creation date, the status, and the
            // discounted sum followed by the currency text.
            lvHistory.Adapter = new TerminalListForm.TextListAdapter(this, historyList.Select(x =>
                $"{x.Name} ({x.DateCreateStr})\n{x.Status}\n{UtilShared.ToCurrencyStr(x.SumWithDiscount)} {AppLocalization.Common.CurrencyStr}").ToList());
            // The empty-list caption is shown only when no order is stored.
            lblEmptyList.SetVisible(historyList.Count == 0, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnSubscribeEvent();
        }

        #region События

        // Status updates and the archive download arrive off the UI thread.
        private void SubscribeEvent()
        {
            // Removing the handlers first means a repeated call still leaves a single subscription
            // of each.
            UnSubscribeEvent();
            AppDelegate.Sender.OnHistoryUpdatingComplete += UpdateListIfNeeded;
            AppDelegate.Sender.OnArchiveLoadingComplete += UpdateListIfNeeded;
            AppDelegate.Sender.OnChangeOrder += ChangeOrderIfNeeded;
        }

        private void UnSubscribeEvent()
        {
            // Called from OnDestroy, so the shared sender stops calling into this destroyed form.
            AppDelegate.Sender.OnHistoryUpdatingComplete -= UpdateListIfNeeded;
            AppDelegate.Sender.OnArchiveLoadingComplete -= UpdateListIfNeeded;
            AppDelegate.Sender.OnChangeOrder -= ChangeOrderIfNeeded;
        }

        private void UpdateListIfNeeded()
        {
            RunOnUiThread(UpdateList);
        }

        /// <summary>
        /// Both handlers ignore their arguments and reload the whole list from the database.
        /// </summary>
        private void ChangeOrderIfNeeded(History history, AppProcessStatusType status)
        {
            RunOnUiThread(UpdateList);
        }

        #endregion
    }
}
