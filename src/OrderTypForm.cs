/*
 * Shows a full-screen overlay where the user picks the order type: delivery, takeaway or eat-in.
 * Each type is offered only if the external config lists it. After construction, InitView must run
 * to bind the views, attach the click handlers, style the form from AppSettings and play the
 * opening animation. Choosing a type may first ask to clear a non-empty basket. It then opens the
 * address or terminal list activity, and the host passes that activity's result Intent to
 * AddressListFormCallback or TerminalListFormCallback. Those callbacks parse the result and call
 * UpdateOrderType, which writes the choice to AppSettings, closes the form and raises the
 * order-type change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace DeliveryMobile
{
    public class OrderTypForm : LinearLayout
    {
        RelativeLayout vBase;
        RelativeLayout btnClose;
        TextView lblTitle;
        TextView lblDelivery;
        TextView lblDeliveryDescription;
        TextView lblSelfService;
        TextView lblSelfServiceDescription;
        TextView lblSelfInside;
        TextView lblSelfInsideDescription;
        LinearLayout vDelivery;
        LinearLayout vSelfService;
        LinearLayout vSelfInside;
        RelativeLayout btnDelivery;
        RelativeLayout btnSelfService;
        RelativeLayout btnSelfInside;

        /// <summary>
        /// A configured color whose alpha is 0 counts as unset and falls back to a general app
        /// color.
        /// </summary>
        private readonly Color orderTypeFormBG = AppColor.OrderTypeFormBG.A.Equals(0) ? AppColor.PopupBG : AppColor.OrderTypeFormBG;
        private readonly Color orderTypeFormText = AppColor.OrderTypeFormText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormText;
        private readonly Color orderTypeFormItemBG = AppColor.OrderTypeFormItemBG.A.Equals(0) ? AppColor.PopupBG : AppColor.OrderTypeFormItemBG;
        private readonly Color orderTypeFormItemText = AppColor.OrderTypeFormItemText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormItemText;
        /// <summary>
        /// When no select background is configured, the form text color is used at alpha 25 out of
        /// 255, a faint tint of the text color.
        /// </summary>
        private readonly Color orderTypeFormItemSelectBG = AppColor.OrderTypeFormItemSelectBG.A.Equals(0) ? Color.Argb(25, AppColor.FormText.R, AppColor.FormText.G, AppColor.FormText.B) : AppColor.OrderTypeFormItemSelectBG;
        private readonly Color orderTypeFormItemSelectText = AppColor.OrderTypeFormItemSelectText.A.Equals(0) ? AppColor.FormText : AppColor.OrderTypeFormItemSelectText;
        private readonly Color orderTypeFormItemSelectDescription = AppColor.OrderTypeFormItemSelectDescription.A.Equals(0) ? AppColor.ButtonSelectBG : AppColor.OrderTypeFormItemSelectDescription;

        private readonly Activity context;

        /// <summary>
        /// Debounce flag shared by the three type buttons. It blocks any further click until about
        /// one second after a click was accepted.
        /// </summary>
        bool clickItem = false;
        private ConfigExternal configExternal = null;

        /// <summary>
        /// OnClose is raised by CloseForm, both from the close button and after a choice succeeds;
        /// the owner removes the form in its handler.
        /// </summary>
        public Action OnClose;
        public Action<OrderTypeEnum> OnSelect;

        /// <summary>
        /// Only inflates and adds the layout. The view fields stay null until InitView runs, so the
        /// callbacks and UpdateOrderType depend on InitView being called first.
        /// </summary>
        public OrderTypForm(Activity context) : base(context)
        {
            this.context = context;
            AddView(LayoutInflater.From(context).Inflate(Resource.Layout.OrderTypForm, null));
        }

        public void InitView()
        {
            // Calls the instance method CloseForm, so the delegate is bound to this form. That
            // lets the -= below remove an earlier subscription when InitView runs again.
            void btnClose_Click(object sender, EventArgs e)
            {
                CloseForm();
            }

            // Read once here and used by OnCreateForm for the available order types and the eat-in
            // label.
            this.configExternal = AppConfig.External;

            SetGravity(GravityFlags.Center);

            this.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            RequestLayout();
            View vMargin = FindViewById<LinearLayout>(Resource.Id.vMargin);
            vMargin.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            vMargin.RequestLayout();

            vBase = FindViewById<RelativeLayout>(Resource.Id.vBase);
            btnClose = FindViewById<RelativeLayout>(Resource.Id.btnClose);
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            lblDelivery = FindViewById<TextView>(Resource.Id.lblDelivery);
            lblDeliveryDescription = FindViewById<TextView>(Resource.Id.lblDeliveryDescription);
            lblSelfService = FindViewById<TextView>(Resource.Id.lblSelfService);
            lblSelfServiceDescription = FindViewById<TextView>(Resource.Id.lblSelfServiceDescription);
            lblSelfInside = FindViewById<TextView>(Resource.Id.lblSelfInside);
            lblSelfInsideDescription = FindViewById<TextView>(Resource.Id.lblSelfInsideDescription);
            vDelivery = FindViewById<LinearLayout>(Resource.Id.vDelivery);
            vSelfService = FindViewById<LinearLayout>(Resource.Id.vSelfService);
            vSelfInside = FindViewById<LinearLayout>(Resource.Id.vSelfInside);
            btnDelivery = FindViewById<RelativeLayout>(Resource.Id.btnDelivery);
            btnSelfService = FindViewById<RelativeLayout>(Resource.Id.btnSelfService);
            btnSelfInside = FindViewById<RelativeLayout>(Resource.Id.btnSelfInside);

            // Unsubscribing before subscribing keeps exactly one handler on each button, even if
            // InitView is called more than once.
            btnClose.Click -= btnClose_Click;
            btnClose.Click += btnClose_Click;

            btnDelivery.Click -= btnDelivery_Click;
            btnDelivery.Click += btnDelivery_Click;
            btnSelfService.Click -= btnSelfService_Click;
            btnSelfService.Click += btnSelfService_Click;
            btnSelfInside.Click -= btnSelfInside_Click;
            btnSelfInside.Click += btnSelfInside_Click;

            // Must come after the FindViewById calls, since OnCreateForm styles those fields.
            OnCreateForm();
            ViewInitAnimate();
        }

        void buttonSelect(RelativeLayout button, TextView label)
        {
            // SrcIn replaces the background's color but keeps its shape and alpha, so the rounded
            // button outline survives the tint.
            button.Background.SetColorFilter(orderTypeFormItemSelectBG, PorterDuff.Mode.SrcIn);
            label.SetTextColor(orderTypeFormItemSelectText);
        }

        void buttonUnSelect(RelativeLayout button)
        {
            // Only the background is reset here. Label colors are set for all three labels in
            // OnCreateForm.
            button.Background.SetColorFilter(orderTypeFormItemBG, PorterDuff.Mode.SrcIn);
        }

        /// <summary>
        /// The flag is cleared in finally, so an exception does not lock the buttons. The
        /// one-second delay counts from the click, not from when the dialog or activity closes, and
        /// the reset runs on a task continuation.
        /// </summary>
        void btnDelivery_Click(object sender, EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(ShowAddressListForm);
            }
            finally
            {
                Task.Delay(1000).ContinueWith(t => {
                    clickItem = false;
                });
            }
        }

        void btnSelfService_Click(object sender, EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(() =>
                {
                    ShowTerminalListForm(false);
                });
            }
            finally
            {
                Task.Delay(1000).ContinueWith(t => {
                    clickItem = false;
                });
            }
        }

        void btnSelfInside_Click(object sender, EventArgs e)
        {
            if (clickItem)
            {
                return;
            }
            clickItem = true;
            try
            {
                ShowOrderTypeForm(() =>
                {
                    ShowTerminalListForm(true);
                });
            }
            finally
            {
                Task.Delay(1000).ContinueWith(t => {
                    clickItem = false;
                });
            }
        }

        #region AddressListForm

        /// <summary>
        /// The current address is passed in only when AddressId is set. Request code 3 identifies
        /// this result, and AddressListFormCallback parses the data it returns.
        /// </summary>
        void ShowAddressListForm()
        {
            Intent intent = new Intent(context, typeof(AddressListForm));
            if (AppSettings.AddressId != Guid.Empty)
                intent.PutExtra("paramInAddress", UtilShared.Serialized(DatabaseHelper.GetAddress(AppSettings.AddressId)));
            intent.PutExtra("paramInIsConfirmNeed", true);
            intent.PutExtra("paramInAnimateSlideFromDown", true);
            context.StartActivityForResult(intent, 3, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.SlideFromDown, Resource.Animation.SlideToDown).ToBundle());
        }

        /// <summary>
        /// Returns without any change when the data is missing, the address JSON is empty or does
        /// not parse, or the terminal id is missing or is not a valid Guid. Only when both values
        /// parse does it switch to delivery with that terminal and address.
        /// </summary>
        public void AddressListFormCallback(Intent data)
        {
            if (data == null)
            {
                return;
            }
            String address = data.GetStringExtra("paramAddress");
            if (address.IsNull())
            {
                return;
            }
            Address addressChosen;
            try
            {
                addressChosen = Newtonsoft.Json.JsonConvert.DeserializeObject<Address>(address);
            }
            catch
            {
                addressChosen = null;
            }
            if (addressChosen == null)
            {
                return;
            }

            String terminalIdStr = data.GetStringExtra("paramTerminalId");
            if (terminalIdStr.IsNull())
            {
                return;
            }
            Guid? terminalId;
            try
            {
                // The Guid constructor throws on a malformed string. The catch turns that into
                // null, so the check below returns early.
                terminalId = new Guid(terminalIdStr);
            }
            catch
            {
                terminalId = null;
            }
            if (!terminalId.HasValue)
            {
                return;
            }
            UpdateOrderType(terminalId, OrderTypeEnum.Delivery, addressChosen);
        }

        #endregion

        #region TerminalListForm

        /// <summary>
        /// Request code 4 identifies this result. paramOrderType tells takeaway from eat-in, and
        /// TerminalListFormCallback reads the same key back from the result.
        /// </summary>
        void ShowTerminalListForm(bool isSelfInside)
        {
            Intent intent = new Intent(context, typeof(TerminalListForm));
            intent.PutExtra("paramIsSelfService", true);
            intent.PutExtra("paramOrderType", isSelfInside ? (int)OrderTypeEnum.SelfInside : (int)OrderTypeEnum.SelfService);
            intent.PutExtra("paramInAnimateSlideFromDown", true);
            context.StartActivityForResult(intent, 4, ActivityOptions.MakeCustomAnimation(context, Resource.Animation.SlideFromDown, Resource.Animation.SlideToDown).ToBundle());
        }

        public void TerminalListFormCallback(Intent data)
        {
            if (data == null)
            {
                return;
            }
            String terminal = data.GetStringExtra("paramTerminal");
            if (terminal.IsNull())
            {
                return;
            }
            DeliveryTerminal terminalChosen;
            try
            {
                terminalChosen = Newtonsoft.Json.JsonConvert.DeserializeObject<DeliveryTerminal>(terminal);
            }
            catch
            {
                terminalChosen = null;
            }
            if (terminalChosen == null)
            {
                return;
            }

            // If the result has no paramOrderType, takeaway (SelfService) is assumed.
            OrderTypeEnum orderType = (OrderTypeEnum)data.GetIntExtra("paramOrderType", (int)OrderTypeEnum.SelfService);

            UpdateOrderType(terminalChosen.Id, orderType);
        }

        #endregion

        void ViewInitAnimate()
        {
            vBase.StartAnimation(AnimationUtils.LoadAnimation(context, Resource.Animation.FormShadowIn));
        }

        void CloseForm()
        {
            OnClose?.Invoke();
        }

        /// <summary>
        /// Restyles the whole form from the current AppSettings. Font, label color and background
        /// tint mark the active type. Only that type's description line is visible. A row is shown
        /// only when the config lists its type. The delivery description shows the saved address
        /// name, and both pickup descriptions show the name of the first active terminal.
        /// </summary>
        void OnCreateForm()
        {
            Util.SetTextFont(AppConfig.FontSizeSmall, new TextView[] { lblDeliveryDescription, lblSelfServiceDescription, lblSelfInsideDescription });
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, new TextView[] { lblDelivery });
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, new TextView[] { lblSelfService });
            Util.SetTextFont(AppConfig.FontSizeSmall, AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, new TextView[] { lblSelfInside });

            vBase.SetBGColor(orderTypeFormBG);
            btnClose.SetBGColor(AppColor.BackButtonProductBG);

            Util.SetTextColor(orderTypeFormText, new TextView[] { lblTitle });
            Util.SetTextColor(orderTypeFormItemText, new TextView[] { lblDelivery, lblSelfService, lblSelfInside });
            Util.SetTextColor(orderTypeFormItemSelectDescription, new TextView[] { lblDeliveryDescription, lblSelfServiceDescription, lblSelfInsideDescription });

            buttonUnSelect(btnDelivery);
            buttonUnSelect(btnSelfService);
            buttonUnSelect(btnSelfInside);

            if (AppSettings.OrderTypeActive == OrderTypeEnum.Delivery)
                buttonSelect(btnDelivery, lblDelivery);
            else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfService)
                buttonSelect(btnSelfService, lblSelfService);
            else if (AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside)
                buttonSelect(btnSelfInside, lblSelfInside);

            // Delivery and takeaway captions are fixed texts. The eat-in caption comes from the
            // external config.
            lblDelivery.SetText("Доставка".ToUpper());
            lblSelfService.SetText("С собой".ToUpper());
            lblSelfInside.SetText(configExternal.SelfServiceInsideText.ToUpper());

            vDelivery.SetVisible(configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.Delivery), true);
            lblDeliveryDescription.SetVisible(AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, true);
            if (vDelivery.IsVisible())
            {
                lblDeliveryDescription.SetText(AppSettings.AddressName);
            }

            var terminalList = DatabaseHelper.GetTerminalList();

            vSelfService.SetVisible(configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfService), true);
            lblSelfServiceDescription.SetVisible(AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, true);
            if (vSelfService.IsVisible())
            {
                // Takeaway and eat-in both show the first active terminal's name. If that list is
                // empty, no name is shown.
                lblSelfServiceDescription.SetText(terminalList?.Find((x) => x.Id == AppSettings.TerminalIdActiveList?.FirstOrDefault())?.Name);
            }
            vSelfInside.SetVisible(configExternal.OrderTypeListAvailable.Any(x => x == OrderTypeEnum.SelfInside), true);
            lblSelfInsideDescription.SetVisible(AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, true);
            if (vSelfInside.IsVisible())
            {
                lblSelfInsideDescription.SetText(terminalList?.Find((x) => x.Id == AppSettings.TerminalIdActiveList?.FirstOrDefault())?.Name);
            }

            // The close button is hidden while no order type is active, so the form can be left
            // only by choosing a type.
            btnClose.SetVisible(AppSettings.OrderTypeActive != OrderTypeEnum.None, true);
        }

        /// <summary>
        /// With an empty basket the next step runs at once. Otherwise a confirmation warns that the
        /// basket will be cleared. OK clears it, raises the basket-change event and then continues.
        /// Cancel does nothing, so the order type stays as it was.
        /// </summary>
        private void ShowOrderTypeForm(Action callback)
        {
            if (DatabaseHelper.GetBasketCount() == 0)
            {
                callback?.Invoke();
                return;
            }
            PopupSimpleDialog popup = new PopupSimpleDialog("Тип заказа", "При смене типа заказа или изменении адреса корзина будет очищена. Вы хотите продолжить?", "OK", "Отмена", null);
            popup.OkClick += () =>
            {
                DatabaseHelper.ClearBasket();
                AppDelegate.Sender?.RaiseEventChangeBasket(null, null);
                callback?.Invoke();
            };
            popup.Show(context);
        }

        /// <summary>
        /// With a terminal id, the active terminal list is replaced by a list holding only that id,
        /// and the type is stored, along with the address for delivery. The form then closes and
        /// the change event is raised. In every case, a terminal list that is null or does not hold
        /// exactly one id resets the type to None. For example, a null id with two stored terminals
        /// ends with None. The three labels' fonts are then refreshed.
        /// </summary>
        private void UpdateOrderType(Guid? terminalId, OrderTypeEnum orderType, Address address = null)
        {
            if (terminalId.HasValue)
            {
                AppSettings.TerminalIdActiveList = new List<Guid>() { terminalId.Value };
                AppSettings.OrderTypeActive = orderType;
                if (address != null)
                {
                    // An address without a LocalId is given a new Guid, so AddressId is set
                    // whenever a delivery address is chosen.
                    AppSettings.AddressId = address.LocalId ?? Guid.NewGuid();
                    AppSettings.AddressName = address.Name;
                }
                CloseForm();
                AppDelegate.Sender?.RaiseEventChangeOrderType();
            }
            var terminalIdActiveList = AppSettings.TerminalIdActiveList;
            if (terminalIdActiveList == null || terminalIdActiveList.Count != 1)
            {
                AppSettings.OrderTypeActive = OrderTypeEnum.None;
            }
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.Delivery, new TextView[] { lblDelivery });
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.SelfService, new TextView[] { lblSelfService });
            Util.SetTextFont(AppSettings.OrderTypeActive == OrderTypeEnum.SelfInside, new TextView[] { lblSelfInside });
        }
    }
}
