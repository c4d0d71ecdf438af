/*
 * Shows an "about" screen inside the AboutActivityGroup parent: the organization logo, contacts,
 * social links, links to legal and service documents, and a button that opens the terminal list.
 * OnCreate binds every view and wires the click handlers. It then calls OnCreateView, which fills
 * the labels and shows or hides each row from the stored organization record and from
 * configExternal. After that it subscribes to the logo-update and app-init events of
 * AppDelegate.Sender. While the form is visible those events are run on the UI thread; while it is
 * hidden they are flagged and replayed by OnResumeForm. Click handlers turn stored values into
 * Android intents (tel:, mailto:, view URL, send text, maps), and a failed start shows a toast.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Square.Picasso;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DeliveryMobile
{
	/// <summary>
	/// Информация о приложении
	/// </summary>
	[Activity(Label = "О нас", ScreenOrientation = ScreenOrientation.Portrait)]
	public class AboutForm : Activity
	{
		/// <summary>
		/// Логотип
		/// </summary>
		private ImageView imgLogo;

		/// <summary>
		/// Scroll container; OnCreate looks it up, but nothing in this class reads it afterwards.
		/// </summary>
		private ScrollView svMain;

		private RelativeLayout vTitle;

		/// <summary>
		/// Заголовок окна
		/// </summary>
		private TextView lblTitle;

		private TextView lblContactCaption;

		/// <summary>
		/// Contacts section; the last line of OnCreateView hides it when every contact row and the
		/// social bar are hidden.
		/// </summary>
		private LinearLayout vContact;

		/// <summary>
		/// Адрес
		/// </summary>
		private TextView lblAddress;

		/// <summary>
		/// Поделиться
		/// </summary>
		private TextView lblShare;

		/// <summary>
		/// Сайт
		/// </summary>
		private TextView lblWww;

		/// <summary>
		/// Телефон
		/// </summary>
		private TextView lblPhone;

		/// <summary>
		/// Электронная почта
		/// </summary>
		private TextView lblEmail;

		private TextView lblAdditionalCaption;

		/// <summary>
		/// Additional-info section; it is shown when any document row or the description is
		/// visible.
		/// </summary>
		private LinearLayout vAdditional;

		/// <summary>
		/// Условия пользовательского соглашения
		/// </summary>
		private TextView lblUserAgreement;

		/// <summary>
		/// Описание организации
		/// </summary>
		private TextView lblDescription;

		/// <summary>
		/// Условия политики конфиденциальности
		/// </summary>
		private TextView lblPrivacyPolicy;

		/// <summary>
		/// Условия оферты
		/// </summary>
		private TextView lblContractOffer;

		/// <summary>
		/// Условия доставки
		/// </summary>
		private TextView lblDeliveryInfo;

		/// <summary>
		/// Условия бонусной системы
		/// </summary>
		private TextView lblBonusInfo;

		/// <summary>
		/// Оплата банковской картой
		/// </summary>
		private TextView lblCardAgreement;

		/// <summary>
		/// Терминалы на карте
		/// </summary>
		private Button btnMaps;

		/// <summary>
		/// Clickable row containers. OnCreate wires their Click events, and OnCreateView toggles
		/// their visibility from the data behind each row.
		/// </summary>
		private LinearLayout vPhone;
		private LinearLayout vEmail;
		private LinearLayout vWww;
		private LinearLayout vAddress;
		private LinearLayout vShare;
		private LinearLayout vSocial;
		private LinearLayout vUserAgreement;
		private LinearLayout vPrivacyPolicy;
		private LinearLayout vContractOffer;
		private LinearLayout vDeliveryInfo;
		private LinearLayout vBonusInfo;
		private LinearLayout vCardAgreement;

		/// <summary>
		/// Social icons; each one is shown only when its configExternal URL passes IsNotNull.
		/// </summary>
		private ImageView imgVk;
		private ImageView imgFacebook;
		private ImageView imgInstagram;
		private ImageView imgYoutube;

		/// <summary>
		/// The parent AboutActivityGroup, obtained with an "as" cast; it starts the dial, mail, URL
		/// and maps activities and hosts the popup dialogs.
		/// </summary>
		private Activity context;

		/// <summary>
		/// Set at the end of OnCreate, so it holds the most recently created instance.
		/// </summary>
		public static AboutForm self;

		/// <summary>
		/// True from SubscribeEvent until OnPause; it decides whether an event is applied now or
		/// saved for OnResumeForm.
		/// </summary>
		private bool isFormVisible;
		/// <summary>
		/// Set when a logo update arrived while the form was hidden; updateImage then carries that
		/// update's file name.
		/// </summary>
		private bool isUpdateImage;
		private bool isAppInitFinish;
		private TabHostForm.UpdateImageProgress updateImage;

		private OrganizationInfo organization;
		/// <summary>
		/// Copy of AppConfig.External. It is taken in OnCreate before OnCreateView reads it, and
		/// refreshed in AppInitFinish.
		/// </summary>
		private ConfigExternal configExternal;

		/// <summary>
		/// Вызывается при создании
		/// </summary>
		/// <param name="savedInstanceState">Сохраненное состояние</param>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.aboutform);

			// With a light status bar background, API 24 and up switch the bar to light-status
			// icons; older versions get a darkened bar colour instead.
			if (Util.IsLight(AppColor.StatusBarBG))
			{
				if ((int)Build.VERSION.SdkInt > 23)
				{
					Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
				}
				else
				{
					Window.SetStatusBarColor(Util.DarkenColor(AppColor.StatusBarBG));
				}
			}

			// Util.UtilContext is pointed at the parent group, so Util helpers called later use
			// it.
			context = Parent as AboutActivityGroup;
			Util.UtilContext = context;

			vTitle = FindViewById<RelativeLayout>(Resource.Id.vTitle);
			lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);

			imgLogo = FindViewById<ImageView>(Resource.Id.imgLogo);
			svMain = FindViewById<ScrollView>(Resource.Id.svMain);

			lblContactCaption = FindViewById<TextView>(Resource.Id.lblContactCaption);
			vContact = FindViewById<LinearLayout>(Resource.Id.vContact);
			vPhone = FindViewById<LinearLayout>(Resource.Id.vPhone);
			lblPhone = FindViewById<TextView>(Resource.Id.lblPhone);
			vEmail = FindViewById<LinearLayout>(Resource.Id.vEmail);
			lblEmail = FindViewById<TextView>(Resource.Id.lblEmail);
			vWww = FindViewById<LinearLayout>(Resource.Id.vWww);
			lblWww = FindViewById<TextView>(Resource.Id.lblWww);
			vAddress = FindViewById<LinearLayout>(Resource.Id.vAddress);
			lblAddress = FindViewById<TextView>(Resource.Id.lblAddress);
			vShare = FindViewById<LinearLayout>(Resource.Id.vShare);
			lblShare = FindViewById<TextView>(Resource.Id.lblShare);
			vSocial = FindViewById<LinearLayout>(Resource.Id.vSocial);
			imgVk = FindViewById<ImageView>(Resource.Id.imgVk);
			imgFacebook = FindViewById<ImageView>(Resource.Id.imgFacebook);
			imgInstagram = FindViewById<ImageView>(Resource.Id.imgInstagram);
			imgYoutube = FindViewById<ImageView>(Resource.Id.imgYoutube);

			vCardAgreement = FindViewById<LinearLayout>(Resource.Id.vCardAgreement);
			vDeliveryInfo = FindViewById<LinearLayout>(Resource.Id.vDeliveryInfo);
			vBonusInfo = FindViewById<LinearLayout>(Resource.Id.vBonusInfo);
			vUserAgreement = FindViewById<LinearLayout>(Resource.Id.vUserAgreement);
			vPrivacyPolicy = FindViewById<LinearLayout>(Resource.Id.vPrivacyPolicy);
			vContractOffer = FindViewById<LinearLayout>(Resource.Id.vContractOffer);

			vAdditional = FindViewById<LinearLayout>(Resource.Id.vAdditional);
			lblAdditionalCaption = FindViewById<TextView>(Resource.Id.lblAdditionalCaption);
			lblCardAgreement = FindViewById<TextView>(Resource.Id.lblCardAgreement);
			lblDeliveryInfo = FindViewById<TextView>(Resource.Id.lblDeliveryInfo);
			lblBonusInfo = FindViewById<TextView>(Resource.Id.lblBonusInfo);
			lblUserAgreement = FindViewById<TextView>(Resource.Id.lblUserAgreement);
			lblPrivacyPolicy = FindViewById<TextView>(Resource.Id.lblPrivacyPolicy);
			lblContractOffer = FindViewById<TextView>(Resource.Id.lblContractOffer);
			lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
			btnMaps = FindViewById<Button>(Resource.Id.btnMaps);

			Util.SetTextFont(AppConfig.CaptionTextBold, AppConfig.CaptionTextFont, lblTitle);
			Util.SetTextFont(AppConfig.FieldCaptionTextBold, lblContactCaption, lblAdditionalCaption);
			Util.SetTextFont(lblAddress, lblShare, lblPhone, lblEmail, lblWww, lblCardAgreement, lblDeliveryInfo, lblBonusInfo, lblUserAgreement, lblPrivacyPolicy, lblContractOffer, lblDescription, btnMaps);

			// Must be assigned before OnCreateView, which reads the URLs and UpdateLink from it.
			configExternal = AppConfig.External;

			vAddress.Click += vAddress_Click;
			vShare.Click += vShare_Click;
			vPhone.Click += vPhone_Click;
			vEmail.Click += vEmail_Click;
			vWww.Click += vWww_Click;
			imgVk.Click += imgVk_Click;
			imgFacebook.Click += imgFacebook_Click;
			imgInstagram.Click += imgInstagram_Click;
			imgYoutube.Click += imgYoutube_Click;
			vCardAgreement.Click += vCardAgreement_Click;
			vDeliveryInfo.Click += vDeliveryInfo_Click;
			vBonusInfo.Click += vBonusInfo_Click;
			vUserAgreement.Click += vUserAgreement_Click;
			vPrivacyPolicy.Click += vPrivacyPolicy_Click;
			vContractOffer.Click += vContractOffer_Click;
			btnMaps.Click += btnMaps_Click;

			// Runs only after every FindViewById above, because it touches nearly all the bound
			// views.
			OnCreateView();

			// SubscribeEvent also sets isFormVisible to true. On the first resume, OnResumeForm
			// therefore returns early, and events arriving before then are applied directly.
			SubscribeEvent();
			self = this;
		}

		private void vAddress_Click(object sender, EventArgs e)
		{
			CallMaps(lblAddress.Text);
		}

		/// <summary>
		/// Shares UpdateLink as plain text through a chooser with an empty title; the row is
		/// visible only when UpdateLink passes IsNotNull.
		/// </summary>
		private void vShare_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent();
			intent.SetAction(Intent.ActionSend);
			intent.PutExtra(Intent.ExtraText, configExternal.UpdateLink);
			intent.SetType("text/plain");
			Intent chooser = Intent.CreateChooser(intent, string.Empty);

			StartActivity(chooser);
		}

		/// <summary>
		/// With no numbers this does nothing, and with one number it dials directly. With several,
		/// it asks through a popup.
		/// </summary>
		private void vPhone_Click(object sender, EventArgs e)
		{
			if ((organization?.PhoneList == null) || (organization.PhoneList.Count == 0))
				return;

			if (organization.PhoneList.Count == 1)
			{
				try
				{
					context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:" + organization.PhoneList[0])));
				}
				catch
				{
					Util.ToastShow("Не удается вызвать номер", ToastLength.Long, this);
				}
				return;
			}

			// The popup lists PhoneOriginalList, but the chosen position indexes PhoneList, so the
			// two lists must line up entry by entry.
			var list = new PopupMenuListDialog("Осуществить вызов?", organization.PhoneOriginalList);
			list.OnButtonClick += position =>
			{
				// Guards against the shown list being longer than PhoneList.
				if (position < organization.PhoneList.Count)
				{
					try
					{
						context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:" + organization.PhoneList[position])));
					}
					catch
					{
						Util.ToastShow("Не удается вызвать номер", ToastLength.Long, this);
					}
				}
			};
			list.Show(context);
		}

		/// <summary>
		/// Works like vPhone_Click, except that the popup shows the same EmailList it sends from.
		/// </summary>
		private void vEmail_Click(object sender, EventArgs e)
		{
			if ((organization?.EmailList == null) || (organization.EmailList.Count == 0))
				return;

			if (organization.EmailList.Count == 1)
			{
				try
				{
					context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("mailto:" + organization.EmailList[0])));
				}
				catch
				{
					Util.ToastShow("Не удается отправить письмо", ToastLength.Long, this);
				}
				return;
			}

			var list = new PopupMenuListDialog("Написать письмо?", organization.EmailList);
			list.OnButtonClick += position =>
			{
				if (position < organization.EmailList.Count)
				{
					try
					{
						context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("mailto:" + organization.EmailList[position])));
					}
					catch
					{
						Util.ToastShow("Не удается отправить письмо", ToastLength.Long, this);
					}
				}
			};
			list.Show(context);
		}

		private void vWww_Click(object sender, EventArgs e)
		{
			if ((organization?.HomePageList == null) || (organization.HomePageList.Count == 0))
				return;

			if (organization.HomePageList.Count == 1)
			{
				CallUrl(organization.HomePageList[0]);
				return;
			}

			var list = new PopupMenuListDialog("Открыть ссылку?", organization.HomePageList.Select(x => x?.Replace("https://", "")?.Replace("http://", "") ?? string.Empty).ToList());
			list.OnButtonClick += position =>
			{
				if (position < organization.HomePageList.Count)
				{
					CallUrl(organization.HomePageList[position]);
				}
			};
			list.Show(context);
		}

		private void imgVk_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.VkPageUrl);
		}

		private void imgFacebook_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.FacebookPageUrl);
		}

		private void imgInstagram_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.InstagramPageUr);
		}

		private void imgYoutube_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.YoutubePageUrl);
		}

		/// <summary>
		/// Each document and social handler passes one configExternal URL to CallUrl, which skips
		/// values that fail IsNull.
		/// </summary>
		private void vCardAgreement_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.OnlinePayAgreementUrl);
		}

		private void vDeliveryInfo_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.DeliveryInfoUrl);
		}

		private void vBonusInfo_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.BonusInfoUrl);
		}

		private void vUserAgreement_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.UserAgreementUrl);
		}

		private void vPrivacyPolicy_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.PrivacyPolicyUrl);
		}

		private void vContractOffer_Click(object sender, EventArgs e)
		{
			CallUrl(configExternal.ContractOfferUrl);
		}

		/// <summary>
		/// Opens the URL with ACTION_VIEW. Any exception from Uri.Parse or StartActivity is
		/// swallowed and replaced by a short toast.
		/// </summary>
		private void CallUrl(string url)
		{
			if (url.IsNull())
				return;

			try
			{
				context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
			}
			catch
			{
				Util.ToastShow("Не удается открыть ссылку", ToastLength.Short, context);
			}
		}

		/// <summary>
		/// Static so it can be called from elsewhere. It sizes the view from the cached bitmap and
		/// then lets Picasso load the file. If there is no cached bitmap, the view is left
		/// untouched.
		/// </summary>
		public static void LoadImage(ImageView imageView, string fileName)
		{
			Bitmap bitmap = DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull);
			if (bitmap == null)
				return;

			// The width is scaled to ImageSizeFull and the height is capped. For example,
			// ImageSizeFull 1000 with aspect 2 gives heightMax 500. A 500x400 bitmap then gets
			// factor 2 and height 800, which is capped to 500.
			float heightMax = AppSettings.ImageSizeFull / AppConfig.ProductFullImageMaxHeightAspect;
			float factor = (float)AppSettings.ImageSizeFull / (float)bitmap.Width;
			float height = bitmap.Height * factor;
			height = height > heightMax ? heightMax : height;

			ViewGroup.LayoutParams layoutParams = imageView.LayoutParameters;
			layoutParams.Height = (int)Math.Round(height);
			imageView.LayoutParameters = layoutParams;
			imageView.RequestLayout();

			// If CheckPhoto rejects the file, the view gets the placeholder and no load is
			// started.
			if (!DatabaseHelper.CheckPhoto(fileName))
			{
				LoadImageFail();
				return;
			}

			try
			{
				using (File file = new File(fileName))
				{
					// Picasso reports the result through the two local callbacks; a synchronous
					// exception takes the same fail path.
					Picasso.Get().Load(file).Into(imageView, LoadImageSuccess, LoadImageFail);
				}
			}
			catch
			{
				LoadImageFail();
			}

			// Clears the placeholder background once the image is in place.
			void LoadImageSuccess()
			{
				imageView.SetBackgroundColor(imageView.Context.Resources.GetColor(Android.Resource.Color.Transparent));
			}

			// The optional exception parameter lets the same function serve as Picasso's error
			// callback and as a direct call. It paints the empty-photo colour and sets a
			// full-width view at heightMax.
			void LoadImageFail(Java.Lang.Exception exception = null)
			{
				imageView.SetBackgroundColor(AppColor.ProductPhotoEmptyBG);
				imageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)heightMax);
				imageView.RequestLayout();
			}
		}

		private void UpdateImage(string fileName)
		{
			LoadImage(imgLogo, fileName);
		}

		/// <summary>
		/// Takes the address label's text. Text that fails IsNull is ignored, and a failure while
		/// opening the maps app shows a short toast.
		/// </summary>
		private void CallMaps(string addressName)
		{
			if (addressName.IsNull())
				return;

			try
			{
				Util.OpenMapsApp(addressName, context);
			}
			catch
			{
				Util.ToastShow("Не удается отобразить место на карте", ToastLength.Short, context);
			}
		}

		/// <summary>
		/// Opens TerminalListForm inside the parent group, passing the caption "На карте", the
		/// current time and the self-service flag.
		/// </summary>
		private void btnMaps_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent(context, typeof(TerminalListForm));
			intent.PutExtra("paramCaption", "На карте");
			// en-US culture fixes the date string format regardless of the device locale.
			intent.PutExtra("paramDeliveryDate", DateTime.Now.ToString(CultureInfo.GetCultureInfo("en-US")));
			intent.PutExtra("paramIsSelfService", true);
			(Parent as AboutActivityGroup).StartChildActivity(typeof(TerminalListForm).Name, intent);
		}

		protected override void OnResume()
		{
			base.OnResume();

			OnResumeForm();
		}

		/// <summary>
		/// Pausing marks the form hidden, so later events are saved for OnResumeForm instead of
		/// being applied.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();

			OnStopForm();
		}

		/// <summary>
		/// Unsubscribing stops AppDelegate.Sender from calling the handlers of a destroyed form.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			UnSubscribeEvent();
		}

		/// <summary>
		/// Back presses go to the parent group only; base.OnBackPressed is not called.
		/// </summary>
		public override void OnBackPressed()
		{
			(Parent as AboutActivityGroup)?.OnBackPressed();
		}

		/// <summary>
		/// Подписка на события
		/// </summary>
		private void SubscribeEvent()
		{
			// Removing first keeps repeated calls from attaching each handler twice.
			UnSubscribeEvent();

			AppDelegate.Sender.OnUpdateImage += UpdateImageIfNeeded;
			AppDelegate.Sender.OnAppInitFinish += AppInitFinishIfNeeded;
			isFormVisible = true;
		}

		/// <summary>
		/// Отмена подписки на события
		/// </summary>
		private void UnSubscribeEvent()
		{
			AppDelegate.Sender.OnUpdateImage -= UpdateImageIfNeeded;
			AppDelegate.Sender.OnAppInitFinish -= AppInitFinishIfNeeded;
		}

		/// <summary>
		/// Обновление изображений справочника
		/// </summary>
		/// <param name="kind">Вид картинки</param>
		/// <param name="id">Идентификатор элемента справочника</param>
		/// <param name="fileName">Имя файла</param>
		private void UpdateImageIfNeeded(TabHostForm.UpdateImageProgress.KindImage kind, Guid id, string fileName)
		{
			// Only organization logo updates matter here.
			if (kind != TabHostForm.UpdateImageProgress.KindImage.OrganizationLogo)
				return;

			// Logo updates are ignored when the tab list contains "loyality".
			if (AppConfig.External.TabList.Any(t => t == "loyality"))
				return;

			if (isFormVisible)
			{
				RunOnUiThread(() =>
				{
					UpdateImage(fileName);
				});
			}
			else
			{
				updateImage = new TabHostForm.UpdateImageProgress(kind, id, fileName);
			}
			// The flag is left true only when the update was saved rather than applied.
			isUpdateImage = !isFormVisible;
		}

		private void AppInitFinishIfNeeded()
		{
			if (isFormVisible)
			{
				RunOnUiThread(AppInitFinish);
			}
			// As with isUpdateImage, this flag stays true only when the form was hidden. The
			// replay in OnResumeForm then runs with the form visible and resets it to false.
			isAppInitFinish = !isFormVisible;
		}

		/// <summary>
		/// Re-reads the external config and rebuilds every row, because init may have changed both
		/// the config and the database.
		/// </summary>
		private void AppInitFinish()
		{
			configExternal = AppConfig.External;
			OnCreateView();
		}

		/// <summary>
		/// Обработка события onResume
		/// </summary>
		private void OnResumeForm()
		{
			// Already visible means this is the first resume after OnCreate, so there is nothing
			// pending.
			if (isFormVisible)
				return;

			isFormVisible = true;

			// Both the flag and the saved update are required, because OnStopForm clears
			// updateImage on each pause.
			if (isUpdateImage && (updateImage != null))
			{
				UpdateImage(updateImage.FileName);
			}
			if (isAppInitFinish)
			{
				// isFormVisible is now true, so this posts AppInitFinish to the UI thread and
				// clears the flag.
				AppInitFinishIfNeeded();
			}
		}

		/// <summary>
		/// Обработка события onStop
		/// </summary>
		private void OnStopForm()
		{
			isFormVisible = false;
			// An update saved before this pause is dropped; only ones arriving afterwards are
			// replayed.
			updateImage = null;
		}

		/// <summary>
		/// Инициализация
		/// </summary>
		private void OnCreateView()
		{
			// The map button shows only when config does not hide it and the database is
			// initialised.
			btnMaps.SetVisible(!(AppConfig.TerminalListByAboutHidden || !AppSettings.DbIsInit));

			vTitle.SetVisible(true);
			// An empty application title falls back to "Delivery Mobile".
			lblTitle.SetText(AppConfig.ApplicationTitle == string.Empty ? "Delivery Mobile" : AppConfig.ApplicationTitle.ToUpper(AppConfig.CaptionTextUpper));
			lblContactCaption.SetText("Контакты".ToUpper());
			lblAdditionalCaption.SetText("Дополнительно".ToUpper());
			btnMaps.SetText("На карте".ToUpper());
			lblShare.SetText("Поделиться приложением");

			// When no organization is stored, only the four contact rows are hidden. The document
			// rows keep their previous visibility.
			organization = DatabaseHelper.GetOrganization();
			if (organization != null)
			{
				if (!string.IsNullOrEmpty(organization.LogoUrl) && !AppConfig.AboutLogoHidden)
				{
					// The logo file name is built from the organization Id, passed twice, and 0.
					// The logo shows only when LogoUrl is set and config does not hide it.
					AboutForm.LoadImage(imgLogo, DatabaseHelper.GetPhotoFileName(organization.Id, organization.Id, 0));
					imgLogo.SetVisible();
				}
				else
				{
					imgLogo.SetHidden();
				}

				if ((organization.PhoneOriginalList?.Count ?? 0) > 0)
				{
					string phoneList = string.Empty;
					// Joins the entries with ", ", adding the separator only once the text so far
					// passes IsNotNull; for example, "a" and "b" give "a, b".
					organization.PhoneOriginalList.ForEach(x => phoneList += ((phoneList.IsNotNull()) ? ", " : "") + x);
					lblPhone.SetText(phoneList);
				}
				else
				{
					lblPhone.SetText(organization.Phone);
				}

				if ((organization.EmailList != null) && (organization.EmailList.Count > 0))
				{
					string emailList = string.Empty;
					organization.EmailList.ForEach(x => emailList += ((emailList.IsNotNull()) ? ", " : "") + x);
					lblEmail.SetText(emailList);
				}
				else
				{
					lblEmail.SetText(organization.Email);
				}

				if ((organization.HomePageList != null) && (organization.HomePageList.Count > 0))
				{
					string homePageList = string.Empty;
					// Same join as above, with each entry's scheme prefix removed.
					organization.HomePageList.ForEach(x => homePageList += ((homePageList.IsNotNull()) ? ", " : "") + x?.Replace("https://", "")?.Replace("http://", ""));
					lblWww.SetText(homePageList);
				}
				else
				{
					lblWww.SetText(organization.HomePage);
				}
				lblAddress.SetText(organization.Address);
				// Each row's visibility follows its label text, so the list and single-value
				// fallbacks are treated alike.
				vPhone.SetVisible(lblPhone.GetText().IsNotNull());
				vEmail.SetVisible(lblEmail.GetText().IsNotNull());
				vWww.SetVisible(lblWww.GetText().IsNotNull());
				vAddress.SetVisible(lblAddress.GetText().IsNotNull());
				vShare.SetVisible(configExternal.UpdateLink.IsNotNull());

				bool paymentTypeVisible = false;
				// The card-payment row needs the agreement URL. A bank review build always shows
				// it; otherwise it is shown only when a stored
				// payment type has a code that, in upper case, equals OnlinePayTypeCode.
				if (configExternal.OnlinePayAgreementUrl.IsNotNull())
				{
					if (AppConfig.IsBankReviewBuild)
					{
						paymentTypeVisible = true;
					}
					else
					{
						List<PaymentType> paymentTypeList = DatabaseHelper.GetPaymentTypeList();
						// Only the stored code is upper-cased; OnlinePayTypeCode is compared as it
						// is.
						paymentTypeVisible = (paymentTypeList != null) && paymentTypeList.FindIndex(x => x.Code.ToUpper() == configExternal.OnlinePayTypeCode) >= 0;
					}
				}
				vCardAgreement.SetVisible(paymentTypeVisible);

				vDeliveryInfo.SetVisible(configExternal.DeliveryInfoUrl.IsNotNull());
				vBonusInfo.SetVisible(configExternal.BonusInfoUrl.IsNotNull());
				vUserAgreement.SetVisible(configExternal.UserAgreementUrl.IsNotNull());
				vPrivacyPolicy.SetVisible(configExternal.PrivacyPolicyUrl.IsNotNull());
				vContractOffer.SetVisible(configExternal.ContractOfferUrl.IsNotNull());
				lblDescription.SetVisible(organization.Description.IsNotNull());
				lblDescription.Text = organization.Description?.Trim();
				// The description is checked on the data rather than the label, alongside every
				// document row.
				vAdditional.SetVisible(vCardAgreement.IsVisible() || vDeliveryInfo.IsVisible() || vBonusInfo.IsVisible() || organization.Description.IsNotNull() ||
					vUserAgreement.IsVisible() || vPrivacyPolicy.IsVisible() || vContractOffer.IsVisible());
				lblAdditionalCaption.SetVisible(vAdditional.IsVisible());
			}
			else
			{
				vPhone.SetHidden();
				vEmail.SetHidden();
				vWww.SetHidden();
				vAddress.SetHidden();
			}
			// Row captions are set only for visible rows.
			if (vCardAgreement.IsVisible())
			{
				lblCardAgreement.SetText("Информация по оплате банковской картой");
			}
			if (vDeliveryInfo.IsVisible())
			{
				lblDeliveryInfo.SetText("Условия доставки заказа");
			}
			if (vBonusInfo.IsVisible())
			{
				lblBonusInfo.SetText("Условия бонусной системы");
			}
			if (vUserAgreement.IsVisible())
			{
				lblUserAgreement.SetText("Пользовательское соглашение");
			}
			if (vPrivacyPolicy.IsVisible())
			{
				lblPrivacyPolicy.SetText("Политика конфиденциальности");
			}
			if (vContractOffer.IsVisible())
			{
				lblContractOffer.SetText("Оферта");
			}

			// The social icons depend only on configExternal, so they are set even when there is
			// no organization.
			imgVk.SetVisible(configExternal.VkPageUrl.IsNotNull());
			imgFacebook.SetVisible(configExternal.FacebookPageUrl.IsNotNull());
			imgInstagram.SetVisible(configExternal.InstagramPageUr.IsNotNull());
			imgYoutube.SetVisible(configExternal.YoutubePageUrl.IsNotNull());
			vSocial.SetVisible(imgVk.IsVisible() || imgFacebook.IsVisible() || imgInstagram.IsVisible() || imgYoutube.IsVisible());
			// The contacts section hides when every row inside it, including the social bar, is
			// hidden.
			vContact.SetVisible(vPhone.IsVisible() || vEmail.IsVisible() || vWww.IsVisible() || vAddress.IsVisible() || vSocial.IsVisible());
		}
	}
}
