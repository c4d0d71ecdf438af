using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// Messages (child of MenuActivityGroup): the push messages shown so far, newest first. They
    /// are kept as JSON in the preference "messageList". Extra paramMessage: the message just
    /// received, whose link is offered on top.
    /// </summary>
    [Activity(Label = "Уведомления", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MessageListForm : Activity
    {
        private List<Message> messageList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.MessageListForm);
            Util.UtilContext = Parent ?? this;

            Button btnBack = FindViewById<Button>(Resource.Id.btnMessageListBack);
            ListView lvMessage = FindViewById<ListView>(Resource.Id.lvMessageList);
            TextView lblEmptyList = FindViewById<TextView>(Resource.Id.lblMessageListEmpty);

            Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, btnBack);
            Util.SetTextFont(lblEmptyList);

            btnBack.Text = UtilShared.ToUpper(AppLocalization.MessageListForm.btnBack, AppConfig.CaptionTextUpper);
            lblEmptyList.Text = AppLocalization.MessageListForm.lblEmptyList;
            btnBack.Click += (s, e) => (Parent as MenuActivityGroup)?.OnBackPressed();

            messageList = GetMessageList();
            lvMessage.Adapter = new TerminalListForm.TextListAdapter(this, messageList.Select(x =>
                string.Join("\n", new[] { x.Date.ToString("dd.MM.yyyy HH:mm"), x.Title, x.Body }.Where(t => UtilShared.IsNotNull(t)))).ToList());
            lblEmptyList.SetVisible(messageList.Count == 0, true);

            // Only a message with a link has anything more to show.
            lvMessage.ItemClick += (s, e) =>
            {
                if (UtilShared.IsNotNull(messageList[e.Position].Url))
                {
                    ShowUrlDialog(Parent ?? this, messageList[e.Position]);
                }
            };

            Message message = null;
            try
            {
                message = JsonConvert.DeserializeObject<Message>(Intent.GetStringExtra("paramMessage") ?? string.Empty);
            }
            catch
            {
            }
            if (UtilShared.IsNotNull(message?.Url))
            {
                ShowUrlDialog(Parent ?? this, message);
            }
        }

        /// <summary>
        /// The message in a dialog; with a link, "Перейти" opens it in the browser.
        /// </summary>
        public static void ShowUrlDialog(Activity context, Message message)
        {
            bool isUrl = UtilShared.IsNotNull(message.Url);
            PopupSimpleDialog popup = new PopupSimpleDialog(message.Title, message.Body,
                isUrl ? AppLocalization.MessageListForm.btnOk : AppLocalization.Common.btnOk, isUrl ? AppLocalization.Common.btnCancel : null);
            popup.OkClick += delegate
            {
                if (!isUrl) return;
                try
                {
                    context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(message.Url)));
                }
                catch
                {
                    Util.ToastShow(AppLocalization.Common.WwwOpenError, ToastLength.Short, context);
                }
            };
            popup.Show(context);
        }

        #region Хранение

        public static List<Message> GetMessageList()
        {
            try
            {
                return JsonConvert.DeserializeObject<List<Message>>(Util.GetSharedString("messageList", null) ?? string.Empty) ?? new List<Message>();
            }
            catch
            {
                return new List<Message>();
            }
        }

        /// <summary>
        /// Puts a message first in the stored list (nothing for null). Its id is fixed here, since
        /// a message without one gets a new id on every read.
        /// </summary>
        public static void SaveMessage(Message message)
        {
            if (message == null) return;

            message.Id = message.Id;
            List<Message> list = GetMessageList();
            list.Insert(0, message);
            Util.SetSharedValue("messageList", JsonConvert.SerializeObject(list));
        }

        #endregion
    }
}
