/*
 * Hosts the profile tab's screens as children of one activity group and builds its menu. MenuForm
 * is the first child. Each time it resumes, it rebuilds parallel lists of row texts and actions
 * from the bonus state and the external config, and a row click runs the action at its position.
 * The order list, an order and the message list start as children through the group's Show
 * methods. These methods also store any push message and pass it as JSON in the extras. The
 * remaining screens and links start as ordinary activities.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace DeliveryMobile
{
    /// <summary>
    /// The profile tab. Its root child MenuForm lists what the config allows: profile (or login),
    /// my orders, messages, bonus card, table booking, feedback and an external link. The order
    /// list, the order and the message list open as children of this group; the other screens
    /// open above the tabs.
    /// </summary>
    [Obsolete]
    [Activity(Label = "Профиль", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MenuActivityGroup : ChildActivityGroup
    {
        /// <summary>
        /// The child shown first when the group starts.
        /// </summary>
        protected override Type RootActivity => typeof(MenuForm);

        #region Показ окон

        /// <summary>
        /// Shows the order list over the menu; a push message about an order that is not stored
        /// yet is shown on it.
        /// </summary>
        public void ShowHistoryList(Message message = null)
        {
            // The current child is ended before the list starts. ShowHistory does not do this, so
            // an order opened from the list is started without closing the list.
            FinishChildActivity();
            // SaveMessage does nothing for null, so a plain menu tap stores nothing. A real
            // message is stored before the form opens, so it also appears in the message list.
            MessageListForm.SaveMessage(message);

            Intent intent = new Intent(this, typeof(HistoryListForm));
            if (message != null)
            {
                intent.PutExtra("paramMessage", JsonConvert.SerializeObject(message));
            }
            StartChildActivity(typeof(HistoryListForm).Name, intent);
        }

        public void ShowHistory(History history, Message message)
        {
            Intent intent = new Intent(this, typeof(HistoryForm));
            // The order travels as JSON. When there is a message, it is also stored and passed the
            // same way, and its OrderStatus is sent as a separate extra.
            intent.PutExtra("paramHistory", JsonConvert.SerializeObject(history));
            if (message != null)
            {
                MessageListForm.SaveMessage(message);
                intent.PutExtra("paramMessage", JsonConvert.SerializeObject(message));
                intent.PutExtra("orderStatus", message.OrderStatus);
            }
            StartChildActivity(typeof(HistoryForm).Name, intent);
        }

        public void ShowBonusInfo()
        {
            // Started from the group itself, not as a child.
            StartActivity(new Intent(this, typeof(BonusInfoForm)));
        }

        /// <summary>
        /// Shows the message list over the menu; a received message is kept in it first.
        /// </summary>
        public void ShowMessageList(Message message)
        {
            FinishChildActivity();
            // Stored before MessageListForm.OnCreate reads the list, so the new message is already
            // its first row.
            MessageListForm.SaveMessage(message);

            Intent intent = new Intent(this, typeof(MessageListForm));
            if (message != null)
            {
                intent.PutExtra("paramMessage", JsonConvert.SerializeObject(message));
            }
            StartChildActivity(typeof(MessageListForm).Name, intent);
        }

        #endregion

        /// <summary>
        /// Root of the profile tab: one row per item, caption and description.
        /// </summary>
        [Activity(Label = "Профиль", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
        public class MenuForm : Activity
        {
            private ListView lvMenu;
            /// <summary>
            /// Parallel to the adapter's rows: the action at index i belongs to row i.
            /// </summary>
            private List<Action> actionList;

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.MenuForm);
                Util.UtilContext = Parent ?? this;

                TextView lblTitle = FindViewById<TextView>(Resource.Id.lblMenuTitle);
                lvMenu = FindViewById<ListView>(Resource.Id.lvMenu);

                Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblTitle);
                lblTitle.Text = UtilShared.ToUpper(AppLocalization.MenuForm.lblTitle, AppConfig.CaptionTextUpper);

                lvMenu.ItemClick += (s, e) => actionList[e.Position]();
            }

            // Rebuilt on every return: a login, a logout or a new config change the items.
            protected override void OnResume()
            {
                base.OnResume();
                UpdateMenu();
            }

            private void UpdateMenu()
            {
                // Null when the form is not hosted by this group; the order and message rows then
                // do nothing.
                MenuActivityGroup group = Parent as MenuActivityGroup;
                ConfigExternal config = AppConfig.External;
                List<string> textList = new List<string>();
                actionList = new List<Action>();

                // Appends the text and the action together, so both lists stay aligned.
                void Add(string title, string description, Action action)
                {
                    textList.Add($"{title}\n{description}");
                    actionList.Add(action);
                }

                // With the bonus system active, the first row opens the profile and shows
                // AppSettings.OwnerPhoneFull as its description. Otherwise it opens the login
                // screen.
                if (AppSettings.BonusSystem.IsActive)
                    Add(AppLocalization.MenuForm.lblTitle, AppSettings.OwnerPhoneFull, () => Open(typeof(ProfileForm)));
                else
                    Add(AppLocalization.ProfileLoginForm.btnBack, AppLocalization.ProfileLoginForm.lblPhoneCaption, () => Open(typeof(ProfileLoginForm)));

                Add(AppLocalization.MenuForm.lblHistory, AppLocalization.MenuForm.lblHistoryDescription, () => group?.ShowHistoryList());

                // Example: with bonus inactive, only notifications enabled and no URLs, there are
                // three rows (login, orders and messages) at positions 0, 1 and 2.
                if (config.MenuNotificationVisible)
                    Add(AppLocalization.MenuForm.lblMessage, AppLocalization.MenuForm.lblMessageDescription, () => group?.ShowMessageList(null));
                if (config.MenuBarCodeVisible)
                    Add(AppLocalization.MenuForm.lblBarCode, AppLocalization.MenuForm.lblBarCodeDescription, () => Open(typeof(BarCodeForm)));
                if (config.MenuBookTableVisible)
                    Add(AppLocalization.MenuForm.lblBookTable, AppLocalization.MenuForm.lblBookTableDescription, () => Open(typeof(BookTableForm)));
                if (UtilShared.IsNotNull(config.MenuFeedbackUrl))
                    Add(AppLocalization.MenuForm.lblFeedback, AppLocalization.MenuForm.lblFeedbackDescription, () => OpenUrl(config.MenuFeedbackUrl));
                if (UtilShared.IsNotNull(config.MenuExternalUrl))
                    Add(config.MenuExternalTitle ?? AppLocalization.MenuForm.lblExternalUrl, config.MenuExternalDescription ?? AppLocalization.MenuForm.lblExternalUrlDescription, () => OpenUrl(config.MenuExternalUrl));

                lvMenu.Adapter = new TerminalListForm.TextListAdapter(this, textList);
            }

            private void Open(Type type)
            {
                // Started from the hosting group when there is one, else from this form.
                Activity context = Parent ?? this;
                context.StartActivity(new Intent(context, type));
            }

            private void OpenUrl(string url)
            {
                // StartActivity throws when no app can handle the link, so any failure here
                // becomes a toast instead of a crash.
                try
                {
                    (Parent ?? this).StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                }
                catch
                {
                    Util.ToastShow(AppLocalization.Common.WwwOpenError, ToastLength.Short, this);
                }
            }
        }
    }
}
