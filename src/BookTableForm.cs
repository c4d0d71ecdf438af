/*
 * Lets the user book a restaurant table: name, phone, a terminal (restaurant), date, time and
 * party size are sent through ApiDeliveryWorker. OnCreate binds the views and handlers, then
 * OnCreateView fills the captions. It preselects the terminal when exactly one allows booking,
 * restores the saved owner name and phone, and resets date, time and person count. A terminal
 * picked in TerminalListForm comes back as JSON in OnActivityResult. btnBook_Click validates with
 * CheckForm and awaits the request under a CancellationTokenSource behind a busy overlay. It then
 * shows either a failure dialog that can start a phone call or a success dialog that closes the
 * form.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Net;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using Android.OS;

namespace DeliveryMobile
{
    [Activity(Label = "Забронировать стол", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BookTableForm : Activity
    {
        TextView lblTitle, lblPhonePrefix, lblTerminalCaption, lblTerminalName, lblTerminalDetail, lblDateTimeCaption, lblPersonCaption, lblPerson, lblTableCaption, lblCommentCaption;
        Button btnDate, btnTime, btnMinus, btnPlus, btnBook;
        RelativeLayout btnTerminal;
        ImageButton btnClose;
        EditText eName, ePhone, eTable, eComment;
        ScrollView svMain;
        RelativeLayout vBusy;
        ImageView pbBusy, imgTerminalSelect;
        /// <summary>
        /// Request code that OnActivityResult matches to know a result came from the terminal
        /// picker.
        /// </summary>
        const int REQUEST_CODE_TERMINALLISTFORM = 1;

        /// <summary>
        /// Static handle to the live form, set in OnCreate and cleared in CloseForm.
        /// </summary>
        public static BookTableForm self = null;
        DeliveryTerminal terminal = null;
        /// <summary>
        /// date keeps only the day, and time supplies only hour and minute. CheckForm and the
        /// booking call combine them, so the day stored inside time is never used.
        /// </summary>
        DateTime date, time;
        /// <summary>
        /// Starts at 0. OnCreateView calls btnPlus_Click once to make it 1, and the plus and minus
        /// buttons keep it within 1..30.
        /// </summary>
        int person = 0;

        /// <summary>
        /// Reset to null to mark the pending request as abandoned. btnBook_Click checks for null
        /// after its await and drops the response.
        /// </summary>
        CancellationTokenSource tokenBookTable;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.BookTableForm);
            Util.UtilContext = this;
            self = this;

            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            svMain = FindViewById<ScrollView>(Resource.Id.svMain);
            eName = FindViewById<EditText>(Resource.Id.eName);
            lblPhonePrefix = FindViewById<TextView>(Resource.Id.lblPhonePrefix);
            ePhone = FindViewById<EditText>(Resource.Id.ePhone);
            lblTerminalCaption = FindViewById<TextView>(Resource.Id.lblTerminalCaption);
            btnTerminal = FindViewById<RelativeLayout>(Resource.Id.btnTerminal);
            lblTerminalName = FindViewById<TextView>(Resource.Id.lblTerminalName);
            lblTerminalDetail = FindViewById<TextView>(Resource.Id.lblTerminalDetail);
            imgTerminalSelect = FindViewById<ImageView>(Resource.Id.imgTerminalSelect);
            lblDateTimeCaption = FindViewById<TextView>(Resource.Id.lblDateTimeCaption);
            btnDate = FindViewById<Button>(Resource.Id.btnDate);
            btnTime = FindViewById<Button>(Resource.Id.btnTime);
            lblPersonCaption = FindViewById<TextView>(Resource.Id.lblPersonCaption);
            btnMinus = FindViewById<Button>(Resource.Id.btnMinus);
            lblPerson = FindViewById<TextView>(Resource.Id.lblPerson);
            btnPlus = FindViewById<Button>(Resource.Id.btnPlus);
            lblTableCaption = FindViewById<TextView>(Resource.Id.lblTableCaption);
            eTable = FindViewById<EditText>(Resource.Id.eTable);
            lblCommentCaption = FindViewById<TextView>(Resource.Id.lblCommentCaption);
            eComment = FindViewById<EditText>(Resource.Id.eComment);
            btnBook = FindViewById<Button>(Resource.Id.btnBook);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);

            btnClose.Click += (s, e) => CloseForm();
            // Opens the terminal picker for a result with the caption passed as an extra. The
            // chosen terminal is applied in OnActivityResult.
            btnTerminal.Click += (s, e) => StartActivityForResult(new Intent(this, typeof(TerminalListForm)).PutExtra("paramCaption", AppLocalization.BookTableForm.lblTerminalCaption), REQUEST_CODE_TERMINALLISTFORM);
            btnDate.Click += btnDate_Click;
            btnTime.Click += btnTime_Click;
            btnMinus.Click += btnMinus_Click;
            btnPlus.Click += btnPlus_Click;
            btnBook.Click += btnBook_Click;

            OnCreateView();
        }

        /// <summary>
        /// A fresh dialog is built on each tap, seeded with the current date. MinDate stops past
        /// days from being picked. OK goes to btnDate_Change and clear resets to today through
        /// btnDate_Clear. Removing each handler before adding it keeps exactly one subscription.
        /// </summary>
        void btnDate_Click(object sender, EventArgs e)
        {
            var tran = FragmentManager.BeginTransaction();
            var dialogDate = new PopupOrderDateDialog("Отмена", "Сейчас", date);
            dialogDate.OnOk -= btnDate_Change;
            dialogDate.OnOk += btnDate_Change;
            dialogDate.OnClear -= btnDate_Clear;
            dialogDate.OnClear += btnDate_Clear;
            dialogDate.MinDate = DateTime.Now;
            dialogDate.Show(tran, "");
        }

        /// <summary>
        /// No minimum is set for time. A time already past on the chosen day is rejected later by
        /// CheckForm.
        /// </summary>
        void btnTime_Click(object sender, EventArgs e)
        {
            var tran = FragmentManager.BeginTransaction();
            var dialogDate = new PopupOrderTimeDialog("Отмена", "Сейчас", time);
            dialogDate.OnOk -= btnTime_Change;
            dialogDate.OnOk += btnTime_Change;
            dialogDate.OnClear -= btnTime_Clear;
            dialogDate.OnClear += btnTime_Clear;
            dialogDate.Show(tran, "");
        }

        /// <summary>
        /// Dials through an ACTION_VIEW tel: intent. A null or empty list does nothing. A single
        /// number is dialed at once. Several numbers are offered in a PopupMenuListDialog, and the
        /// chosen index is range-checked before dialing. A failure to start the intent only shows a
        /// toast.
        /// </summary>
        private void CallPhone(List<string> phoneList)
        {
            if (phoneList == null || phoneList.Count == 0)
                return;
            if (phoneList.Count == 1)
            {
                try
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:" + phoneList[0])));
                }
                catch
                {
                    Util.ToastShow("Не удается вызвать номер", ToastLength.Long, this);
                }
            }
            else
            {
                var dialog = new PopupMenuListDialog("Осуществить вызов?", phoneList);
                dialog.OnButtonClick -= Dialog_PhoneClick;
                dialog.OnButtonClick += Dialog_PhoneClick;
                dialog.Show(this);
                void Dialog_PhoneClick(int index)
                {
                    if (index < phoneList.Count)
                    {
                        try
                        {
                            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:" + phoneList[index])));
                        }
                        catch
                        {
                            Util.ToastShow("Не удается вызвать номер", ToastLength.Long, this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only an OK result from the terminal picker is handled. A missing extra becomes an empty
        /// string. A deserialization exception is swallowed and UpdateTerminal ignores null, so on
        /// either failure the current terminal stays selected.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Ok && requestCode == REQUEST_CODE_TERMINALLISTFORM)
            {
                var jsonTerminal = data.GetStringExtra("paramTerminal") ?? string.Empty;
                try
                {
                    UpdateTerminal(JsonConvert.DeserializeObject<DeliveryTerminal>(jsonTerminal));
                }
                catch { }
            }
        }

        /// <summary>
        /// Shown just before the request; the finally block in btnBook_Click always pairs it with
        /// HideBusy.
        /// </summary>
        private void ShowBusy()
        {
            vBusy.SetVisible(true, true);
            pbBusy.StartProgressBar();
        }

        private void HideBusy()
        {
            pbBusy.StopProgressBar();
            vBusy.SetHidden(true);
        }

        /// <summary>
        /// Clears the static handle before finishing, then plays the exit animation instead of the
        /// default one.
        /// </summary>
        public void CloseForm()
        {
            self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.anim_form_exit);
        }

        /// <summary>
        /// Back navigation uses the same exit animation as CloseForm.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            OverridePendingTransition(0, Resource.Animation.anim_form_exit);
        }

        /// <summary>
        /// The terminal list for the current region keeps only terminals that allow booking. When
        /// exactly one remains it is preselected, its hint and arrow are hidden, and the picker is
        /// disabled. A null list or any other count leaves the picker active. The last three calls
        /// set the defaults: today, now plus one hour, and one person.
        /// </summary>
        void OnCreateView()
        {
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
            Util.SetTextFont(AppConfig.FieldCaptionTextFontSize, AppConfig.FieldCaptionTextBold, lblTerminalCaption, lblDateTimeCaption, lblPersonCaption, lblTableCaption, lblCommentCaption);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblPhonePrefix, lblTerminalName, btnTime, btnDate, btnBook);
            Util.SetTextFont(AppConfig.FontSizeListItemDesc, lblTerminalDetail);
            Util.SetTextFont(AppConfig.FontSizeMedium, eName, ePhone, eTable, eComment, lblPerson);

            lblTitle.SetText(UtilShared.ToUpper("Забронировать стол", AppConfig.CaptionTextUpper));

            eName.SetHint("Имя*");
            lblPhonePrefix.SetText("+7");
            ePhone.SetHint("9261234567*");

            lblTerminalCaption.SetText("Где".ToUpper());
            lblTerminalName.SetText("Место не выбрано");
            lblTerminalDetail.SetText("Нажмите для выбора места");

            lblDateTimeCaption.SetText("Когда".ToUpper());
            btnDate.SetText("Сегодня");

            lblPersonCaption.SetText("Сколько вас".ToUpper());

            lblTableCaption.SetText("№ стола".ToUpper());
            eTable.SetHint("№ стола");

            lblCommentCaption.SetText("Комментарий".ToUpper());
            btnBook.SetText("Забронировать".ToUpper());

            var terminalList = DatabaseHelper.GetTerminalList(AppSettings.Region, Guid.Empty)?
                .Where(t => !t.IsBookProhibited).ToList();
            if (terminalList != null && terminalList.Count == 1)
            {
                UpdateTerminal(terminalList.First());
                lblTerminalDetail.SetHidden(true);
                imgTerminalSelect.SetHidden(true);
                btnTerminal.SetEnabled(false);
            }

            if (UtilShared.IsNotNull(AppSettings.OwnerName))
                eName.SetText(AppSettings.OwnerName);
            if (UtilShared.IsNotNull(AppSettings.OwnerPhone))
                ePhone.SetText(AppSettings.OwnerPhone);

            btnDate_Clear();
            btnTime_Clear();
            btnPlus_Click(btnPlus, null);
        }

        /// <summary>
        /// A null terminal leaves the selection unchanged. The label shows the address, or the name
        /// when the address is empty, or an empty string when both are missing.
        /// </summary>
        void UpdateTerminal(DeliveryTerminal term = null)
        {
            if (term == null) return;
            terminal = term;
            lblTerminalName.SetText(UtilShared.IsNull(term.Address) ? term.Name ?? string.Empty : term.Address);
            lblTerminalName.SetTextColor(AppColor.FormText);
            Util.SetTextColor(term == null ? AppColor.WarningText : AppColor.FormText, lblTerminalName);
        }

        /// <summary>
        /// Resets the date to today and labels it with the day and month.
        /// </summary>
        void btnDate_Clear()
        {
            date = DateTime.Now.Date;
            btnDate.SetText($"Сегодня ({date.ToString("dd.MM")})");
        }

        /// <summary>
        /// Resets the time to one hour from now. Example: at 14:20 the button shows 15:20, and only
        /// that hour and minute are used later.
        /// </summary>
        void btnTime_Clear()
        {
            time = DateTime.Now.AddHours(1);
            btnTime.SetText($"{time.ToString("HH:mm")}");
        }

        /// <summary>
        /// The chosen day keeps the "today" label format when it equals today, and otherwise shows
        /// plain dd.MM.
        /// </summary>
        void btnDate_Change(DateTime newDate)
        {
            date = newDate.Date;
            if (date == DateTime.Now.Date)
                btnDate.SetText($"Сегодня ({date.ToString("dd.MM")})");
            else
                btnDate.SetText(date.ToString("dd.MM"));
        }

        /// <summary>
        /// Keeps only the picked hour and minute, anchored to today. The day always comes from
        /// date.
        /// </summary>
        void btnTime_Change(DateTime newDate)
        {
            time = DateTime.Now.Date.AddHours(newDate.Hour).AddMinutes(newDate.Minute);
            btnTime.SetText($"{time.ToString("HH:mm")}");
        }

        /// <summary>
        /// Does nothing while the button is disabled. After each change minus is enabled only above
        /// 1 and plus only below 30. Example: going from 2 to 1 disables minus, so the count never
        /// reaches 0.
        /// </summary>
        void btnMinus_Click(object sender, EventArgs e)
        {
            if (btnMinus.IsEnabled())
            {
                person--;
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }

        void btnPlus_Click(object sender, EventArgs e)
        {
            if (btnPlus.IsEnabled())
            {
                person++;
                lblPerson.SetText(person.ToString());
                btnMinus.SetEnabled(person > 1);
                btnPlus.SetEnabled(person < 30);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each with a toast: connectivity,
        /// name, phone, terminal, then a start time not in the past. Name and phone only have to be
        /// non-empty, and a failing field gets focus. Example: date today, time 10:00, current time
        /// 11:00 gives 10:00 &lt; 11:00, so the form is rejected.
        /// </summary>
        bool CheckForm()
        {
            if (!Util.IsOnline(this))
            {
                Util.ToastShow($"Отсутствует подключение", ToastLength.Short, this);
                return false;
            }
            if (string.IsNullOrEmpty(eName.Text))
            {
                Util.ToastShow("Необходимо ввести имя получателя", ToastLength.Short, this);
                eName.SetFocus();
                return false;
            }
            if (string.IsNullOrEmpty(ePhone.Text))
            {
                Util.ToastShow("Необходимо ввести телефон получателя", ToastLength.Short, this);
                ePhone.SetFocus();
                return false;
            }
            if (terminal == null)
            {
                Util.ToastShow("Необходимо выбрать ресторан", ToastLength.Short, this);
                return false;
            }
            var dt = date.Date.AddHours(time.Hour).AddMinutes(time.Minute);
            if (dt < DateTime.Now)
            {
                Util.ToastShow($"Указано некорректное время", ToastLength.Short, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The busy overlay comes up only after validation passes. The finally block hides it on
        /// every path, including the early return after cancellation.
        /// </summary>
        async void btnBook_Click(object sender, EventArgs e)
        {
            if (!CheckForm())
                return;
            ShowBusy();
            try
            {
                Util.HideKeyboard(this);
                // Cancels any earlier request before a new token is made, so only the latest
                // request can reach the result handling.
                tokenBookTable?.Cancel();
                tokenBookTable = null;
                tokenBookTable = new CancellationTokenSource();

                ApiDeliveryWorker.DeliveryResponse response;
                // Any exception from the call, cancellation included, becomes a null response and
                // is handled as a failure unless the token has been cleared.
                try
                {
                    // Name and phone are taken from the edited fields checked in CheckForm.
                    response = await ApiDeliveryWorker.BookTableAsync(eName.Text, lblPhonePrefix.Text + ePhone.Text, terminal.Id, date.Date.AddHours(time.Hour).AddMinutes(time.Minute), person, eTable.Text, eComment.Text, tokenBookTable.Token);
                }
                catch
                {
                    response = null;
                }
                if (tokenBookTable == null) //токен сброшен, значит обмен отменен
                    return;
                else if (response == null || response.ErrorCode == ApiDeliveryWorker.ErrorCode.Error)
                {
                    // With no terminal phones, the organization phone is put into the terminal's
                    // own PhoneList. That keeps the call button available in the failure dialog.
                    if (terminal.PhoneList == null && UtilShared.IsNotNull(AppSettings.OrganizationPhone))
                        terminal.PhoneList = new List<string> { AppSettings.OrganizationPhone };
                    // The server's message is shown when present, with a fixed text otherwise. The
                    // second button appears only when there is a phone list, and it dials through
                    // CallPhone.
                    var dialogCannot = new PopupSimpleDialog("Забронировать стол", response?.DisplayMessage ?? "Не удалось забронировать стол. Попробуйте повторить позднее", "OK", terminal.PhoneList != null ? "Позвонить" : null);
                    dialogCannot.CancelClick -= DialogCannot_CancelClick;
                    dialogCannot.CancelClick += DialogCannot_CancelClick;
                    dialogCannot.Show(this);
                    void DialogCannot_CancelClick()
                    {
                        CallPhone(terminal.PhoneList);
                    }
                }
                else
                {
                    // Success dialog: its OK button cancels the token and closes the form through
                    // CloseFormRequestAbort.
                    var dialogOk = new PopupSimpleDialog("Забронировать стол", response.DisplayMessage ?? "Спасибо! Ваша заявка на бронь стола принята", "OK", null);
                    dialogOk.OkClick -= CloseFormRequestAbort;
                    dialogOk.OkClick += CloseFormRequestAbort;
                    dialogOk.Show(this);
                }
            }
            finally
            {
                HideBusy();
            }
        }

        /// <summary>
        /// Cancels and clears the token first, so a response still in flight is ignored, then
        /// closes the form.
        /// </summary>
        private void CloseFormRequestAbort()
        {
            tokenBookTable?.Cancel();
            tokenBookTable = null;
            CloseForm();
        }
    }
}
