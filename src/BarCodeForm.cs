/*
 * Shows the user's bonus card as a QR or Code 128 image and lets the user open an order by typing
 * or scanning a two-part short code. On creation the activity binds its views, wires handlers,
 * then awaits OnCreateView. OnCreateView draws the stored card number, or first fetches one
 * through UpdateCardNumber. Both short-code paths, typing four characters into each box or a
 * camera scan, end in btnCheckinOrder_Click. That method joins the halves with a dash and sends
 * them to CheckinOrder, which checks the format and shows the server's answer in a dialog. The
 * static self reference is set once creation finishes and cleared by both close paths.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using ZXing.Mobile;

namespace DeliveryMobile
{
    [Activity(Label = "", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class BarCodeForm : Activity, View.IOnTouchListener
    {
        /// <summary>
        /// Request code passed to the system camera permission request in CheckCameraPermission.
        /// </summary>
        private const int RequestCameraPermissionCode = 1;

        private ImageButton btnClose = null;
        private Button btnRefresh = null;
        private Button btnCheckinOrder = null;
        private ImageView imgCaptionBG = null;
        private ImageView imgBarCode = null;
        private ImageView imgCode128 = null;
        private ImageView imgQR = null;
        private TextView lblTitle = null;
        private TextView lblDescription = null;
        private TextView lblCheckinOrder = null;
        private TextView lblDivider = null;
        private ImageView pbBusy = null;
        private RelativeLayout vBusy = null;
        private RelativeLayout rlClient = null;
        private RelativeLayout rlCaption = null;
        private RelativeLayout svBaseContent = null;
        private LinearLayout vCheckinOrder = null;
        private LinearLayout vMain = null;
        private LinearLayout vBarcodeCard = null;
        private EditText e1 = null;
        private EditText e2 = null;
        private ImageButton btnClear = null;
        private ImageButton btnCamera = null;
        private ScrollView svBase = null;

        /// <summary>
        /// Static handle to the open form; it stays null until OnCreate has awaited OnCreateView,
        /// and back or close resets it to null.
        /// </summary>
        public static BarCodeForm self = null;
        /// <summary>
        /// Passed to ShowBarCode and on to GetBarcodeAsync, where the size is taken from the
        /// display metrics instead.
        /// </summary>
        private float viewWidth;
        private ConfigExternal configExternal;
        /// <summary>
        /// Set while a camera scan writes both halves of the code, so the TextChanged handlers skip
        /// their auto-submit and focus logic for those programmatic edits.
        /// </summary>
        private bool shortCodeIsCamera = false;

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.BarCodeForm);

            // StatusBar
            if (Util.IsLight(AppColor.StatusBarBG))
            {
                // Only API levels above 23 get the light status bar flag, which draws dark icons
                // on the light background; older levels get a darkened status bar color instead.
                if ((int)Android.OS.Build.VERSION.SdkInt > 23)
                {
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                }
                else
                {
                    Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
                }
            }

            // Assigned before any other Util call in this method, so helpers that rely on this
            // context see the current activity.
            Util.UtilContext = this;

            rlClient = FindViewById<RelativeLayout>(Resource.Id.vClient);
            rlCaption = FindViewById<RelativeLayout>(Resource.Id.vFormCaption);
            vMain = FindViewById<LinearLayout>(Resource.Id.vMain);
            vBusy = FindViewById<RelativeLayout>(Resource.Id.vBusy);
            btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            imgCaptionBG = FindViewById<ImageView>(Resource.Id.imgCaptionBG);
            lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            imgCode128 = FindViewById<ImageView>(Resource.Id.imgCode128);
            imgQR = FindViewById<ImageView>(Resource.Id.imgQR);
            btnRefresh = FindViewById<Button>(Resource.Id.btnRefresh);
            pbBusy = FindViewById<ImageView>(Resource.Id.pbBusy);
            vBarcodeCard = FindViewById<LinearLayout>(Resource.Id.vBarcodeCard);
            lblDivider = FindViewById<TextView>(Resource.Id.lblDivider);
            vCheckinOrder = FindViewById<LinearLayout>(Resource.Id.vCheckinOrder);
            lblCheckinOrder = FindViewById<TextView>(Resource.Id.lblCheckinOrder);
            btnCheckinOrder = FindViewById<Button>(Resource.Id.btnCheckinOrder);
            e1 = FindViewById<EditText>(Resource.Id.eTextBox1);
            e2 = FindViewById<EditText>(Resource.Id.eTextBox2);
            btnClear = FindViewById<ImageButton>(Resource.Id.btnClear);
            btnCamera = FindViewById<ImageButton>(Resource.Id.btnCamera);
            svBase = FindViewById<ScrollView>(Resource.Id.svBase);
            svBaseContent = FindViewById<RelativeLayout>(Resource.Id.svBaseContent);

            pbBusy.SetColor(AppColor.FormText);

            // A tap on empty content hides the keyboard and drops focus from whichever short-code
            // box has it.
            svBaseContent.Click += (sender, e) =>
            {
                Util.HideKeyboard(this);
                svBaseContent.FindFocus()?.ClearFocus();
            };
            btnClose.Click += (sender, e) => CloseForm();
            btnRefresh.Click += async (sender, e) =>
            {
                // The && short-circuits: the barcode is redrawn only after UpdateCardNumber
                // succeeds, and the hint text changes only when both steps succeed. No busy
                // overlay is shown here.
                if (await UpdateCardNumber(this) && await ShowBarCode(imgBarCode, viewWidth, AppSettings.BonusSystem.UserCardNumber))
                {
                    lblDescription.Text = "Поднесите код к сканеру";
                }
            };
            btnCheckinOrder.Click += btnCheckinOrder_Click;

            // Auto-submit: when this box reaches 4 characters and the other box also has 4, the
            // order is opened at once; otherwise focus moves to the other box with the caret at
            // its end. Example: e1 "1234" and e2 "56" moves focus to e2.
            e1.TextChanged += (sender, e) =>
            {
                if (shortCodeIsCamera) return;
                btnClear.SetVisible(e1.Text.IsNotNull() || e2.Text.IsNotNull(), false);
                if (e1.Text.Length == 4)
                {
                    if (e2.Text.Length == 4)
                    {
                        Util.HideKeyboard(this);
                        btnCheckinOrder_Click(btnCheckinOrder, null);
                    }
                    else
                    {
                        e2.SetFocus();
                        e2.SetSelection(e2.Text.Length);
                    }
                }
            };
            // Same rule as the e1 handler with the roles swapped, so the code is submitted
            // whichever box is filled last.
            e2.TextChanged += (sender, e) =>
            {
                if (shortCodeIsCamera) return;
                btnClear.SetVisible(e1.Text.IsNotNull() || e2.Text.IsNotNull(), false);
                if (e2.Text.Length == 4)
                {
                    if (e1.Text.Length == 4)
                    {
                        Util.HideKeyboard(this);
                        btnCheckinOrder_Click(btnCheckinOrder, null);
                    }
                    else
                    {
                        e1.SetFocus();
                        e1.SetSelection(e1.Text.Length);
                    }
                }
            };

            e1.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus) return;
                // Scrolls the base view to a y equal to its own height, which clamps to the
                // bottom, 500 ms after either box gains focus.
                svBase.PostDelayed(() => { svBase.SmoothScrollTo(0, svBase.Height); }, 500);
            };
            e2.FocusChange += (sender, e) =>
            {
                if (!e.HasFocus) return;
                svBase.PostDelayed(() => { svBase.SmoothScrollTo(0, svBase.Height); }, 500);
            };

            // Clears both halves and reopens the keyboard on the first box so a new code can be
            // typed.
            btnClear.Click += (sender, e) =>
            {
                Extension.SetText(e1, string.Empty);
                Extension.SetText(e2, string.Empty);
                e1.SetFocus();
                btnClear.SetHidden(false);
                Util.ShowKeyboard(this);
            };
            // The touch listener handles the click itself, see OnTouch.
            btnClear.SetOnTouchListener(this);
            btnClear.SetHidden();

            btnCamera.Click += btnCamera_Click;
            btnCamera.SetOnTouchListener(this);

            viewWidth = 0;

            // The static self reference is assigned only after this await, so it stays null while
            // the barcode is still loading.
            await OnCreateView();

            self = this;
        }

        /// <summary>
        /// Returns true for every event, which consumes it, so the click for these image buttons is
        /// raised here by PerformClick on Up. Down dims the button to half opacity; Up and Cancel
        /// restore full opacity.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (v is ImageButton)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        v.Alpha = 0.5f;
                        break;
                    case MotionEventActions.Up:
                        v.Alpha = 1f;
                        v.PerformClick();
                        break;
                    case MotionEventActions.Cancel:
                        v.Alpha = 1f;
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Fades the new barcode in from transparent over 600 ms.
        /// </summary>
        private static void SetBarcodeImage(ImageView imageView, Bitmap bitmap)
        {
            imageView.SetImage(bitmap);
            var alpha = new AlphaAnimation(0.0f, 1.0f) { Duration = 600 };
            imageView.StartAnimation(alpha);
        }
        /// <summary>
        /// StartRefresh and StopRefresh show or hide the busy overlay together with its animated
        /// indicator and are paired through try/finally blocks.
        /// </summary>
        private void StartRefresh()
        {
            vBusy.SetVisible();
            pbBusy.StartProgressBar();
        }
        private void StopRefresh()
        {
            vBusy.SetHidden();
            pbBusy.StopProgressBar();
        }

        /// <summary>
        /// Sizes the bitmap from the screen width in pixels. QR gets a square of half the width,
        /// for example 1080 px gives 540x540. Code 128 keeps the full width with a height of 120
        /// dp, for example density 3 gives 1080x360. The context must be a View, since its
        /// Resources supply the metrics.
        /// </summary>
        private static async Task<Bitmap> GetBarcodeAsync(object context, string text, float viewWidth)
        {
            var r = ((View)context).Resources;
            var width = r.DisplayMetrics.WidthPixels;
            var density = r.DisplayMetrics.Density;
            var height = 0;
            if (AppConfig.External.BarCodeType == BarCodeTypeEnum.QR)
            {
                width = Convert.ToInt16(width / 2f);
                height = width;
            }
            else
            {
                height = Convert.ToInt16(density * 120);
            }

            return await BarcodeInitAsync(text, width, height);
        }

        /// <summary>
        /// Renders with zero margin on a thread-pool thread through Task.Run, so encoding the image
        /// does not block the UI thread; the format follows the same configured barcode type as the
        /// sizing.
        /// </summary>
        private static async Task<Bitmap> BarcodeInitAsync(string text, int width, int height)
        {
            return await Task.Run(() =>
            {
                var writer = new BarcodeWriter
                {
                    Format = AppConfig.External.BarCodeType == BarCodeTypeEnum.QR ? ZXing.BarcodeFormat.QR_CODE : ZXing.BarcodeFormat.CODE_128,
                    Options = new ZXing.Common.EncodingOptions { Width = width, Height = height, Margin = 0 },
                    Renderer = new ZXing.Mobile.BitmapRenderer()
                };
                return writer.Write(text);
            });
        }

        /// <summary>
        /// Built with the library's default overlay, a localized cancel label and an empty flash
        /// button label.
        /// </summary>
        private static MobileBarcodeScanner GetZXingScanner(object context)
        {
            return new MobileBarcodeScanner
            {
                UseCustomOverlay = false,
                CancelButtonText = "Отмена",
                FlashButtonText = string.Empty
            };
        }

        /// <summary>
        /// Returns false whenever permission is denied. With a rationale flag only the
        /// explanation dialog is shown; without it, the system request runs, and the scan must be
        /// tapped again after the user answers.
        /// </summary>
        private static async Task<bool> CheckCameraPermission(object context)
        {
            var activity = (Activity)context;
            // Only Denied leads to a request or rationale; the scanner library is initialized with
            // the application only once the camera permission is held.
            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) == Permission.Denied)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.Camera))
                {
                    var dialog = new PopupSimpleDialog("Открыть заказ", AppConfig.NsCameraUsageDescription, "OK", null, null);
                    dialog.Show(activity);
                }
                else
                {
                    ActivityCompat.RequestPermissions(activity, new string[] { Manifest.Permission.Camera }, RequestCameraPermissionCode);
                }

                return false;
            }

            MobileBarcodeScanner.Initialize(activity.Application);
            return true;
        }

        public override void OnBackPressed()
        {
            // Like CloseForm, clears the static reference and plays the same shrink-out exit
            // animation, here after the base class handles the back press.
            base.OnBackPressed();

            self = null;
            OverridePendingTransition(0, Resource.Animation.Alpha_To_Small_Down);
        }

        private void CloseForm()
        {
            self = null;
            Finish();
            OverridePendingTransition(0, Resource.Animation.Alpha_To_Small_Down);
        }

        /// <summary>
        /// Applies texts, fonts and colors, then shows each section according to the external
        /// configuration. The divider appears only when both the barcode card and the check-in
        /// section are visible. The image view is chosen once by barcode type, and both image views
        /// start hidden until a bitmap is drawn.
        /// </summary>
        private async Task OnCreateView()
        {
            imgCaptionBG.SetVisible(AppConfig.CaptionImageBG);
            Extension.SetText(lblTitle, "Бонусная карта".ToUpper(AppConfig.CaptionTextUpper));
            lblDescription.Text = "Поднесите код к сканеру";
            Extension.SetText(btnRefresh, "Обновить".ToUpper());
            Extension.SetText(lblCheckinOrder, "Введите код с вашего чека");
            Extension.SetText(btnCheckinOrder, "Открыть заказ".ToUpper());

            // Шрифты
            Util.SetTextFont(AppConfig.CaptionTextFont, AppConfig.FontSizeFormTitle, AppConfig.CaptionTextBold, lblTitle);
            Util.SetTextFont(AppConfig.FontSizeSmall, lblDescription, btnRefresh, lblCheckinOrder, btnCheckinOrder);

            // Цвета
            Util.SetTextColor(AppColor.FormText, lblDescription);

            var cardNumber = AppSettings.BonusSystem.UserCardNumber;
            lblDescription.SetVisible(cardNumber.IsNotNull(), false);

            configExternal = AppConfig.External;
            imgBarCode = configExternal.BarCodeType == BarCodeTypeEnum.QR ? imgQR : imgCode128;
            imgCode128.SetHidden();
            imgQR.SetHidden();
            // Resets the overlay before StartRefresh below; the finally block hides it again even
            // if drawing or fetching throws.
            StopRefresh();

            vBarcodeCard.SetVisible(configExternal.BarcodeCardAvailable);
            vCheckinOrder.SetVisible(configExternal.CheckinOrderAvailable);
            btnCamera.SetVisible(!configExternal.CheckinOrderCameraHidden);
            lblDivider.SetVisible(vBarcodeCard.IsVisible() && vCheckinOrder.IsVisible());

            Extension.SetText(e1, string.Empty);
            Extension.SetText(e2, string.Empty);

            var result = false;
            StartRefresh();
            try
            {
                if (cardNumber.IsNotNull())
                {
                    result = await ShowBarCode(imgBarCode, viewWidth, cardNumber);
                }
                else
                {
                    // With no stored number, a card is fetched first and the barcode is drawn from
                    // whatever number UpdateCardNumber saved. In this branch result reflects only
                    // the fetch, not the drawing.
                    result = await UpdateCardNumber(this);
                    if (result)
                    {
                        await ShowBarCode(imgBarCode, viewWidth, AppSettings.BonusSystem.UserCardNumber);
                    }
                }
            }
            finally
            {
                StopRefresh();
            }

            // The final text depends only on result, overwriting the hint set above, and is shown
            // either way.
            lblDescription.Text = result ? "Поднесите код к сканеру" : "Не удалось сформировать код. Нажмите кнопку \"ОБНОВИТЬ\"";
            lblDescription.SetVisible();
        }

        /// <summary>
        /// Returns false when the bonus system is inactive, the device is offline or the customer
        /// lookup fails, with a toast for the last two. Once a customer is found it returns true
        /// even if adding a card failed. In that case the stored number becomes empty, and
        /// ShowBarCode then has nothing to draw.
        /// </summary>
        public static async Task<bool> UpdateCardNumber(object context)
        {
            if (!AppSettings.BonusSystem.IsActive) return false;
            if (!Util.IsOnline(context))
            {
                Util.ToastShow("Отсутствует подключение", ToastLength.Short, context);
                return false;
            }

            var customer = await ApiDeliveryWorker.Bonus.GetCustomer(
                AppSettings.OwnerPhoneFull,
                AppSettings.BonusSystem.CustomerId,
                null);

            if (customer == null || !customer.Id.HasValue)
            {
                Util.ToastShow("Произошла ошибка на сервере", ToastLength.Short, context);
                return false;
            }

            var track = string.Empty;
            // The first card's track is reused unless there is no card, the track is missing or it
            // is longer than 20 characters. In those cases a new card is registered with a track
            // derived from the phone number without its plus sign.
            if (customer.Cards == null || customer.Cards.Count == 0 || customer.Cards[0].Track.IsNull() || customer.Cards[0].Track.Length > 20)
            {
                // HashPhone yields at most 10 digits, since the absolute value of an int is at
                // most 2147483647.
                track = HashPhone(AppSettings.OwnerPhoneFull.Replace("+",""));
                var result = await ApiDeliveryWorker.Bonus.AddCustomerCard(customer.Id.Value, track);
                if (result == null)
                {
                    // A null reply or an error code leaves the track empty; the server's problem
                    // text is toasted when present.
                    track = string.Empty;
                }
                else if (result.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Error)
                {
                    if (result.Problem.IsNotNull()) Util.ToastShow(result.Problem, ToastLength.Short, context);
                    track = string.Empty;
                }
            }
            else
            {
                track = customer.Cards[0].Track;
            }

            // The card number is saved even when empty, replacing any previous value.
            AppSettings.BonusSystem.UserCardNumber = track ?? string.Empty;
            return true;
        }

        /// <summary>
        /// Returns true only when a bitmap was produced and shown; an empty number leaves the image
        /// view untouched and returns false.
        /// </summary>
        public static async Task<bool> ShowBarCode(ImageView imageView, float viewWidth, string number)
        {
            if (number.IsNotNull())
            {
                var bitmap = await GetBarcodeAsync(imageView, number, viewWidth);
                if (bitmap != null)
                {
                    SetBarcodeImage(imageView, bitmap);
                    imageView.SetVisible();
                    return true;
                }
                
                imageView.SetHidden(false);
                return false;
            }
            return false;
        }

        private static string HashPhone(string number)
        {
            // Returns an empty string for a missing number or a hash of zero; otherwise the
            // absolute hash value as decimal digits.
            if (number.IsNull()) return string.Empty;
            var result = Math.Abs(number.GetHashCode());
            return result == 0 ? string.Empty : result.ToString();
        }

        /// <summary>
        /// Runs the camera scan under the busy overlay. A cancelled scan or denied permission
        /// yields null and exits silently. A code not shaped like four characters, a dash, four
        /// characters gets an error dialog.
        /// </summary>
        private async void btnCamera_Click(object sender, EventArgs e)
        {
            StartRefresh();
            try
            {
                var code = await GetCodeByCamera(this);
                if (code.IsNull())
                {
                    return;
                }

                if (code.Length != 9 || code.IndexOf('-') != 4)
                {
                    new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK", null, null).Show(this);
                    return;
                }
                // Example: "1234-5678" fills e1 with "1234" and e2 with "5678". The flag is set
                // around both writes so that TextChanged does not submit a half-updated pair, and
                // the single submit happens explicitly below.
                shortCodeIsCamera = true;
                Extension.SetText(e1, code.Substring(0, 4));
                Extension.SetText(e2, code.Substring(5, 4));
                shortCodeIsCamera = false;

                // The TextChanged handlers returned early during the fill, so the clear button
                // visibility is updated here instead.
                btnClear.SetVisible(e1.Text.IsNotNull() || e2.Text.IsNotNull(), false);
                btnCheckinOrder_Click(btnCheckinOrder, null);
            }
            finally
            {
                StopRefresh();
            }
        }

        public static async Task<string> GetCodeByCamera(object context)
        {
            if (!await CheckCameraPermission(context))
            {
                return null;
            }

            var scanner = GetZXingScanner(context);
            var result = await scanner?.Scan();
            // Trims the scanned text and removes every inner space, for example " 1234 - 5678 "
            // becomes "1234-5678". It returns null when no result or text came back.
            return result?.Text?.Trim().Replace(" ", string.Empty);
        }

        /// <summary>
        /// Focus is cleared first so neither box keeps the keyboard open while the request runs.
        /// Missing text is treated as empty, so "12" and "5678" send "12-5678", which CheckinOrder
        /// rejects by length.
        /// </summary>
        private async void btnCheckinOrder_Click(object sender, EventArgs e)
        {
            e1.ClearFocus();
            e2.ClearFocus();

            StartRefresh();
            try
            {
                await CheckinOrder((e1.Text ?? string.Empty) + "-" + (e2.Text ?? string.Empty), this);
            }
            finally
            {
                StopRefresh();
            }
        }

        public static async Task CheckinOrder(string shortCode, object context)
        {
            // Valid codes are exactly 9 characters with the dash at index 4; anything else shows
            // the error dialog without a server call.
            if (shortCode.IsNull() || shortCode.Length != 9 || shortCode.IndexOf('-') != 4)
            {
                new PopupSimpleDialog("Заказ", "Ваш код неверный", "OK", null, null).Show(context);
                return;
            }

            var message = "Не удалось открыть заказ";

            var response = await ApiDeliveryWorker.Bonus.CheckinOrder(AppSettings.OwnerPhoneFull, shortCode);
            var caption = "Заказ";
            // Success requires a reply with a success error code. The caption gains the order
            // number when one is returned, and the server's display message replaces the default
            // success text when present. Otherwise the generic failure message is shown, so a
            // dialog always appears.
            if (response != null && response.ErrorCode == ApiDeliveryWorker.Bonus.ErrorCode.Success)
            {
                if (response.Number.IsNotNull())
                {
                    caption += $" №{response.Number}";
                }
                message = response.DisplayMessage.IsNotNull() 
                    ? response.DisplayMessage 
                    : "Вы успешно авторизовались в заказе";
            }

            var dialog = new PopupSimpleDialog(caption, message, "OK", null, null);
            dialog.Show(context);
        }
    }
}
