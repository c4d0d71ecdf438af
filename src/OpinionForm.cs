/*
 * Lets the user rate a past order with stars and a comment, sends the opinion through
 * ApiDeliveryWorker and, on success, writes it into the stored order history. OnCreate restores
 * any earlier opinion from the extras, replaces its OrderId with the one in paramOrderId, and
 * wires the five star buttons to SetRate. The rate field and the DeliveryOpinion built here are
 * the state that btnSend_Click reads. Only a successful server reply marks the opinion sent,
 * stores it through SaveOpinion, sets Result.Ok and closes the screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The opinion on an order: an overall rating of 1 to 5 and a comment, sent to the server.
    /// Extras paramOrderId, paramOrderNumber, paramOpinion (JSON of an earlier DeliveryOpinion or
    /// null). A sent opinion is kept in the stored order, so the order no longer offers it.
    /// </summary>
    [Activity(Label = "Оставить отзыв", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class OpinionForm : Activity
    {
        private Button[] btnRateList;
        private EditText eComment;
        private Button btnSend;
        private DeliveryOpinion opinion;
        /// <summary>
        /// The number of filled stars, 0 to 5; 0 means no rating has been chosen.
        /// </summary>
        private int rate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OpinionForm);
            Util.UtilContext = this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnOpinionBack);
            TextView lblNumber = FindViewById<TextView>(Resource.Id.lblOpinionNumber);
            TextView lblRate = FindViewById<TextView>(Resource.Id.lblOpinionRate);
            btnRateList = new[]
            {
                FindViewById<Button>(Resource.Id.btnOpinionRate1), FindViewById<Button>(Resource.Id.btnOpinionRate2),
                FindViewById<Button>(Resource.Id.btnOpinionRate3), FindViewById<Button>(Resource.Id.btnOpinionRate4),
                FindViewById<Button>(Resource.Id.btnOpinionRate5)
            };
            eComment = FindViewById<EditText>(Resource.Id.eOpinionComment);
            btnSend = FindViewById<Button>(Resource.Id.btnOpinionSend);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblRate);
            Util.SetTextFont(lblNumber, eComment, btnSend);
            Util.SetTextFont(btnRateList);

            btnBack.Text = UtilShared.ToUpper(AppLocalization.OpinionForm.btnBack, AppConfig.CaptionTextUpper);
            lblNumber.Text = $"{AppLocalization.HistoryForm.btnBack} {AppLocalization.Common.Number}{Intent.GetStringExtra("paramOrderNumber")}";
            lblRate.Text = AppLocalization.OpinionForm.lblRate.ToUpper();
            eComment.Hint = AppLocalization.OpinionForm.eCommentHint;
            btnSend.Text = AppLocalization.OpinionForm.btnSend.ToUpper();

            try
            {
                // A missing extra is read as an empty string. A parse failure or a null result
                // both fall back to a new DeliveryOpinion below.
                opinion = JsonConvert.DeserializeObject<DeliveryOpinion>(Intent.GetStringExtra("paramOpinion") ?? string.Empty);
            }
            catch
            {
                opinion = null;
            }
            opinion = opinion ?? new DeliveryOpinion();
            Guid.TryParse(Intent.GetStringExtra("paramOrderId"), out Guid orderId);
            // An id that cannot be parsed leaves Guid.Empty, and SaveOpinion then finds no stored
            // order for it.
            opinion.OrderId = orderId;

            // An earlier opinion that was not sent comes back as it was left.
            int mark = 0;
            // Uses the stored SurveyItemType.Common mark when there is one, otherwise the config's
            // default rank. SetRate clamps either value into 0 to 5.
            SetRate(opinion.Marks != null && opinion.Marks.TryGetValue(SurveyItemType.Common, out mark) ? mark : AppConfig.External.FeedbackRankDefault);
            eComment.Text = opinion.Comment ?? string.Empty;

            for (int i = 0; i < btnRateList.Length; i++)
            {
                // A fresh copy on each pass, so each handler keeps its own value (button i sets
                // rate i+1) instead of the loop variable's final value.
                int value = i + 1;
                btnRateList[i].Click += (s, e) => SetRate(value);
            }
            btnBack.Click += (s, e) => OnBackPressed();
            btnSend.Click += btnSend_Click;
        }

        private void SetRate(int value)
        {
            // Clamps the value, so 7 gives 5 and -1 gives 0. Every button below rate then shows a
            // filled star in the select colour; with rate 3, buttons 0 to 2 are filled and buttons
            // 3 and 4 stay empty.
            rate = Math.Max(0, Math.Min(5, value));
            for (int i = 0; i < btnRateList.Length; i++)
            {
                btnRateList[i].Text = i < rate ? "★" : "☆";
                btnRateList[i].SetTextColor(i < rate ? AppColor.ButtonSelectBG : AppColor.FormText);
            }
        }

        private async void btnSend_Click(object sender, EventArgs e)
        {
            // Sending is refused only when both the rating and the comment are empty. A comment
            // alone, or a rating alone, is enough.
            if (rate == 0 && UtilShared.IsNull(eComment.Text))
            {
                Util.ToastShow(AppLocalization.OpinionForm.SaveCheck, ToastLength.Short, this);
                return;
            }
            if (!Util.IsOnline(this))
            {
                Util.ToastShow(AppLocalization.Common.IsOffline, ToastLength.Short, this);
                return;
            }
            Util.HideKeyboard(this);

            // Replaces any earlier marks with the single common mark, even when rate is 0.
            opinion.Marks = new Dictionary<string, int> { { SurveyItemType.Common, rate } };
            opinion.Comment = eComment.Text;

            // The button is off while the request runs, so a second tap cannot send again. A
            // thrown exception is handled like a missing response.
            btnSend.Enabled = false;
            ApiDeliveryWorker.DeliveryResponse response;
            try
            {
                response = await ApiDeliveryWorker.SendOpinionAsync(opinion);
            }
            catch
            {
                response = null;
            }
            btnSend.Enabled = true;

            // On failure the screen stays open with what was entered, and the server's message is
            // shown when there is one.
            if (response == null || response.ErrorCode != ApiDeliveryWorker.ErrorCode.Success)
            {
                Util.ToastShow(response?.DisplayMessage ?? AppLocalization.Common.ServerError, ToastLength.Short, this);
                return;
            }

            // Set only after a successful reply, so the stored order records the opinion as sent.
            opinion.IsSend = true;
            SaveOpinion();

            Util.ToastShow(response.DisplayMessage ?? "Спасибо за отзыв!", ToastLength.Short, this);
            SetResult(Result.Ok);
            Finish();
        }

        /// <summary>
        /// Keeps the opinion in its stored order and tells the open order screens.
        /// </summary>
        private void SaveOpinion()
        {
            List<History> historyList = DatabaseHelper.GetHistoryList();
            // If no stored order has this OrderId, nothing is written locally and no change event
            // is raised.
            History history = historyList.Find(x => x.OrderId == opinion.OrderId);
            if (history == null) return;

            history.Opinion = opinion;
            DatabaseHelper.SaveHistoryList(historyList);
            // With no sender registered, the change event is skipped.
            AppDelegate.Sender?.RaiseEventChangeOrder(history, AppProcessStatusType.NotProcessing);
        }
    }
}
