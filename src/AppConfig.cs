/*
 * Supplies the app's build-time settings from one static class: application identity, service
 * keys, feature flags, limits, and a large set of layout, font and angle values. Almost every
 * member is a getter that returns a fixed literal, so it gives the same result on every call and
 * changes only when this class is edited and rebuilt. The exception is External, which holds no
 * value itself and forwards reads and writes to AppSettings. That makes it the only setting here
 * that can change while the app runs. Two members are true constants rather than properties.
 */
namespace DeliveryMobile
{
    /// <summary>
    /// A static class, so it has no instances and no constructor, and callers read members by name.
    /// It declares no fields, so it keeps no state of its own apart from what AppSettings holds
    /// behind External.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// This is a const, not a property, so its value is copied into each calling assembly at
        /// compile time. Changing it means rebuilding those callers as well as this class.
        /// </summary>
        public const string ApplicationName = "Delivery Mobile";
        /// <summary>
        /// Reads ApplicationName on every call, so the title and the name always match. A title
        /// that differs from the name would need its own literal here.
        /// </summary>
        public static string ApplicationTitle { get { return ApplicationName; } }
        /// <summary>
        /// Also a const, so the same rebuild rule as ApplicationName applies. Every getter below,
        /// by contrast, is evaluated fresh at each call.
        /// </summary>
        public const string PackageName = "com.melvanor.deliverymobile";
        /// <summary>
        /// Service keys are plain string getters. Nothing here checks their format or content, so
        /// callers receive whatever literal is written here, unchanged.
        /// </summary>
        public static string FacebookAppId { get { return "YOUR_FACEBOOK_APP_ID"; } }
        public static string GoogleMapsApiKey { get { return "YOUR_GOOGLE_MAPS_API_KEY"; } }
        /// <summary>
        /// A whole-number limit of 7. Because it is an int, it cannot express part of a day.
        /// </summary>
        public static int PreorderDeliveryMaxDay { get { return 7; } }
        /// <summary>
        /// Flags from here on are fixed booleans, each returning a literal. A caller that tests one
        /// always takes the same branch within a given build.
        /// </summary>
        public static bool ProductFormCloseAfterToBasket { get { return true; } }
        public static bool OrderSendFormShowCreateDate { get { return true; } }
        public static bool OrderSendFormDeliveryTimeApproximately { get { return false; } }
        /// <summary>
        /// Returns false, so any code path gated on this flag is not taken until the literal is
        /// changed.
        /// </summary>
        public static bool BasketCountByProduct { get { return false; } }

        public static bool BasketModifierGroupNameVisible { get { return true; } }

        public static bool ModifierSumVisible { get { return true; } }

        public static bool OrderSendBonusZeroHidden { get { return false; } }
        public static bool DecimalPlacesZeroVisible { get { return false; } }

        public static bool ProductPricePrefixHidden { get { return false; } }

        public static bool AddressCommentHidden { get { return false; } }
        public static bool ButtonFullWidth { get { return true; } }

        public static bool ProductModifierGroupHidden { get { return false; } }

        public static bool AddressFormPageNewDefault { get { return false; } }

        /// <summary>
        /// Returns true for every build made from this source; there is no runtime switch for it
        /// here.
        /// </summary>
        public static bool License { get { return true; } }

        /// <summary>
        /// Returns false, so behaviour gated on this flag stays off in this build.
        /// </summary>
        public static bool IsBankReviewBuild { get { return false; } }

        public static string LanguageCode { get { return ""; } }

        /// <summary>
        /// An uppercase two-letter string, returned exactly as written; no case conversion happens
        /// here.
        /// </summary>
        public static string LocaleCode { get { return "RU"; } }

        /// <summary>
        /// An expected length of 10 as an int. Every reader shares this single getter, so editing
        /// it changes all of them at once, and there is no per-locale variant here.
        /// </summary>
        public static int PhoneLength { get { return 10; } }

        /// <summary>
        /// The permission prompt texts are Russian literals, in line with LocaleCode returning RU.
        /// They are not loaded from resources here, so translating them means editing these strings
        /// directly.
        /// </summary>
        public static string NsLocationWhenInUseUsageDescription { get { return "Мы используем ваше местоположение, чтобы найти точку поблизости"; } }

        public static string NsCameraUsageDescription { get { return "Для сканирования QR-кодов, необходимо предоставить доступ к камере"; } }

        public static string NotificationSubscribeTopic { get { return ""; } }

        /// <summary>
        /// A free-form string rather than an enum, so a misspelled value still compiles and is only
        /// noticed, if at all, where it is compared.
        /// </summary>
        public static string AppType { get { return "default"; } }

        public static string YandexAppMetricaApiKey { get { return "YOUR_APPMETRICA_API_KEY"; } }

        /// <summary>
        /// Font sizes are floats. Whole literals such as 24 convert to float implicitly, while
        /// fractional ones need the f suffix, as on FontSizeSmall.
        /// </summary>
        public static float FontSizeHistoryOrderNumber { get { return 24; } }
        public static float FontSizeHistoryOrderDate { get { return 12; } }

        public static bool TerminalListByAboutHidden { get { return false; } }


        public static bool AboutLogoHidden { get { return false; } }

        public static bool AppThemeLight { get { return true; } }
        public static bool FontSystem { get { return false; } }
        /// <summary>
        /// iOS font names come in regular and bold pairs. The second pair currently returns the
        /// same names as the first, so code that chooses between the pairs sees no difference until
        /// one of them is edited.
        /// </summary>
        public static string FontNameIos { get { return "SFUIText-Regular"; } }
        public static string FontNameBoldIos { get { return "SFUIText-Bold"; } }
        public static string FontName2Ios { get { return "SFUIText-Regular"; } }
        public static string FontNameBold2Ios { get { return "SFUIText-Bold"; } }
        /// <summary>
        /// Sizes step down from 16 to 14 to 12.2. Nothing here enforces that order, so an edit
        /// could make Small larger than Medium.
        /// </summary>
        public static float FontSizeLarge { get { return 16; } }
        public static float FontSizeMedium { get { return 14; } }
        public static float FontSizeSmall { get { return 12.2f; } }
        public static string StartActivityImageAspect { get { return "centerCrop"; } }
        public static bool CaptionImageBG { get { return false; } }
        /// <summary>
        /// Angles are ints, with values such as 0, 180 and 270 across the class, while margins and
        /// radii are floats, so an angle cannot carry a fraction.
        /// </summary>
        public static int CaptionBGAngle { get { return 270; } }
        public static bool LogoVisible { get { return true; } }
        public static bool SearchVisible { get { return true; } }
        public static int BackButtonSelectAngle { get { return 0; } }
        public static int BackButtonRightSelectAngle { get { return 0; } }
        /// <summary>
        /// Font choices like this one are keys such as font1 rather than font names. The same key
        /// is repeated on many members, so they only change together if each one is edited.
        /// </summary>
        public static string CaptionTextFont { get { return "font1"; } }
        public static bool CaptionTextBold { get { return false; } }
        public static float FontSizeFormTitle { get { return 16; } }
        public static bool CaptionTextUpper { get { return true; } }
        /// <summary>
        /// Alignment choices use lowercase words such as right, top, left, bottom and center, and
        /// round types use words such as all, top and left. Because these are strings, the compiler
        /// cannot flag a word outside that set.
        /// </summary>
        public static string BasketCountAlign { get { return "right"; } }
        public static string BasketCountAlignVertical { get { return "top"; } }
        public static float BasketCountMargin { get { return 5; } }
        public static int BasketPriceBGAngle { get { return 270; } }
        public static string BasketPriceTextFont { get { return "font1"; } }
        public static bool BasketPriceTextBold { get { return false; } }
        public static float FontSizeBasketSum { get { return 14; } }
        /// <summary>
        /// Round, padding and stroke values are floats. A stroke width of 0 is returned as is; no
        /// minimum is applied here.
        /// </summary>
        public static float BasketPriceRound { get { return 10; } }
        public static float BasketPriceVerticalPadding { get { return 5; } }
        public static float BasketPriceHorizontalPadding { get { return 6; } }
        public static float BasketPriceStrokeWidth { get { return 0; } }
        public static string DepartmentTagTextFont { get { return "font1"; } }
        public static float DepartmentTagRound { get { return 10; } }
        public static float DepartmentPanelRound { get { return 5; } }
        public static float DepartmentItemRound { get { return 0; } }
        public static float DepartmentItemMargin { get { return 14; } }
        public static bool ShowDepartmentIsFromSlidingMenu { get { return false; } }
        public static int ListViewBGAngle { get { return 0; } }
        public static float ActionMarginRight { get { return 32; } }
        public static float ActionCellMarginTop { get { return 0; } }
        public static float ActionCellMarginBottom { get { return 0; } }
        public static float ActionCellMarginLeft { get { return 8; } }
        public static float ActionCellMarginRight { get { return 8; } }
        public static float ActionCellRound { get { return 10; } }
        public static float ActionPhotoRound { get { return 10; } }
        public static string ActionPhotoRoundType { get { return "all"; } }
        /// <summary>
        /// A fractional factor of 2.7, written with the f suffix because a double literal does not
        /// convert to float implicitly.
        /// </summary>
        public static float ActionPhotoHeightAspect { get { return 2.7f; } }
        public static bool ActionPhotoCenterCrop { get { return true; } }
        public static float ActionNameHeight { get { return 0; } }
        public static float ActionNameTextFontSize { get { return 12; } }
        public static bool ActionNameTextFontBold { get { return false; } }
        public static bool ActionNameTextUpper { get { return false; } }
        public static float ActionIndicatorViewHeight { get { return 25; } }
        public static float ActionIndicatorSize { get { return 8; } }
        public static string ListItemCaptionTextFont { get { return "font1"; } }
        public static float FontSizeListItemCaptionText { get { return 12; } }
        public static bool ListItemCaptionTextBold { get { return true; } }
        public static string ListItemCaptionTextAlign { get { return "center"; } }
        public static float ListItemCaptionHorizontalPadding { get { return 13; } }
        public static float ListItemCaptionVerticalPadding { get { return 5; } }
        public static string ListItemCaptionHorizontalAlign { get { return "left"; } }
        public static string ListItemCaptionVerticalAlign { get { return "bottom"; } }
        public static float ListItemCaptionMarginTop { get { return 0f; } }
        public static float ListItemCaptionMarginBottom { get { return 0f; } }
        public static float ListItemCaptionMarginLeft { get { return 0f; } }
        public static float ListItemCaptionMarginRight { get { return 0f; } }
        /// <summary>
        /// The only negative layout value in the class. It is returned unchanged, so any meaning of
        /// -1 lies with the code that reads it.
        /// </summary>
        public static float ListItemCaptionWidth { get { return -1; } }
        public static float ListItemCaptionRound { get { return 2; } }
        public static string ListItemCaptionRoundType { get { return "top"; } }
        public static bool CategoryTextUpper { get { return true; } }
        public static float ListItemGroupMarginLeft { get { return 6; } }
        public static float ListItemGroupMarginRight { get { return 6; } }
        public static float ListItemGroupMarginTop { get { return 6; } }
        public static float ListItemGroupMarginBottom { get { return 6; } }
        public static string ListItemGroupPhotoRoundType { get { return "all"; } }
        public static float ListItemGroupPhotoRound { get { return 10; } }
        public static bool ListItemGroupPhotoCenterCrop { get { return true; } }
        public static float ListItemMarginLeft { get { return 8; } }
        public static float ListItemMarginRight { get { return 8; } }
        public static float ListItemMarginTop { get { return 8; } }
        public static float ListItemMarginBottom { get { return 8; } }
        public static float ListItemPaddingTop { get { return 8; } }
        public static float ListItemPaddingLeft { get { return 8; } }
        public static float ListItemPaddingRight { get { return 8; } }
        public static float ListItemPaddingBottom { get { return 8; } }
        public static int ListItemBGAngle { get { return 0; } }
        public static float ListItemStrokeWidth { get { return 0; } }
        public static float ListItemHeight { get { return 88; } }
        public static float ListItemRound { get { return 5; } }
        public static bool ListItemSeparatorShow { get { return false; } }
        public static bool ListItemPhotoWidthFullScreen { get { return false; } }
        /// <summary>
        /// Width and height are both 96 and ListItemPhotoAspect is 1, which agree (96 / 96 = 1).
        /// They are three separate literals, though, so changing one does not update the others.
        /// </summary>
        public static float ListItemPhotoWidth { get { return 96; } }
        public static float ListItemPhotoHeight { get { return 96; } }
        public static float ListItemPhotoAspect { get { return 1; } }
        public static float ListItemPhotoMarginTop { get { return 0; } }
        public static float ListItemPhotoMarginLeft { get { return 0; } }
        public static float ListItemPhotoMarginRight { get { return 8; } }
        public static float ListItemPhotoMarginBottom { get { return 0; } }
        public static float ListItemPhotoRound { get { return 3; } }
        public static string ListItemPhotoRoundType { get { return "left"; } }
        public static bool ListItemPhotoCenterCrop { get { return true; } }
        public static float ListItemStickerSize { get { return 20; } }
        public static string ListItemStickerHorizontalAlign { get { return "right"; } }
        public static string ListItemStickerVerticalAlign { get { return "top"; } }
        public static float ListItemStickerMarginTop { get { return 8; } }
        public static float ListItemStickerMarginLeft { get { return 8; } }
        public static float ListItemStickerMarginRight { get { return 8; } }
        public static float ListItemStickerMarginBottom { get { return 8; } }
        public static float ProductCategoryTextSize { get { return 10; } }
        public static string ProductCategoryTextFont { get { return "font1"; } }
        public static bool ProductCategoryTextBold { get { return false; } }
        public static bool ProductCategoryTextUpper { get { return true; } }
        public static float ProductCategoryRound { get { return 10; } }
        public static string ProductCategoryAlignHorizontal { get { return "left"; } }
        public static string ProductTextFont { get { return "font1"; } }
        public static bool ProductTextBold { get { return true; } }
        public static float FontSizeListItemName { get { return 15; } }
        public static bool ProductTextUpper { get { return false; } }
        public static float FontSizeListItemDesc { get { return 13; } }
        public static int ButtonListCellBGAngle { get { return 180; } }
        public static bool ButtonListCellTextBold { get { return false; } }
        public static float ButtonListCellStrokeWidth { get { return 0; } }
        public static bool WeightVisible { get { return true; } }
        public static bool WeightTextBold { get { return false; } }
        public static string PriceTextFont { get { return "font1"; } }
        public static bool PriceTextBold { get { return true; } }
        public static float FontSizeListItemPrice { get { return 13; } }
        public static float FontSizeButtonListCell { get { return 10; } }
        public static float FontSizeButtonPriceListCell { get { return 13; } }
        public static float ButtonListCellSelectStrokeWidth { get { return 0; } }
        public static float ButtonListCellVerticalPadding { get { return 5; } }
        public static float ButtonListCellHorizontalPadding { get { return 7; } }
        public static float FontSizeListItemMod { get { return 9; } }
        public static bool ProductListFooterByCategoryFoodVisible { get { return false; } }
        public static float SlidingMenuCaptionTextNameSize { get { return 15; } }
        public static float SlidingMenuCaptionTextBonusSize { get { return 12; } }
        public static float SlidingMenuCaptionTextDescSize { get { return 11; } }
        public static bool SlidingMenuTextBold { get { return false; } }
        public static bool SlidingMenuSelectTextBold { get { return false; } }
        /// <summary>
        /// Another string choice, so the same exact-spelling rule as the alignment words applies.
        /// </summary>
        public static string SlidingMenuBG { get { return "image"; } }
        /// <summary>
        /// Menu width and its inner sizes are independent literals. The column uses 16 + 182 = 198
        /// of the 230 width, and the logo spans 67 + 80 = 147. No check here keeps the parts inside
        /// the whole.
        /// </summary>
        public static float SlidingMenuWidth { get { return 230; } }
        public static float SlidingMenuColumnWidth { get { return 182; } }
        public static float SlidingMenuColumnLeftMargin { get { return 16; } }
        public static float SlidingMenuLogoWidth { get { return 80; } }
        public static float SlidingMenuLogoLeftMargin { get { return 67; } }
        public static float SlidingMenuLogoBottomMargin { get { return 10; } }
        public static float SlidingMenuShadowWidth { get { return 15; } }
        public static float SlidingMenuFirstItemTopMargin { get { return 6; } }
        public static float SlidingMenuItemHeight { get { return 42; } }
        public static float FontSizeSlidingMenuItem { get { return 15; } }
        public static string SlidingMenuTextFont { get { return "font1"; } }
        public static int FormBGAngle { get { return 0; } }
        public static int ButtonBGAngle { get { return 180; } }
        public static float ButtonRound { get { return 12; } }
        public static float ButtonStrokeWidth { get { return 0; } }
        public static float ButtonSelectStrokeWidth { get { return 0; } }
        public static int ButtonOnTitleBGAngle { get { return 180; } }
        public static float ButtonSwitcherRound { get { return 7; } }
        public static float ButtonSwitcherHeight { get { return 26; } }
        public static float ProductFullImageMaxHeightAspect { get { return 1f; } }
        public static bool ProductPhotoCenterCrop { get { return false; } }
        public static float ProductOnCardTextSize { get { return 16f; } }
        public static bool ProductOnCardTextBold { get { return false; } }
        public static bool WeightOnCardTextBold { get { return false; } }
        public static bool ViewFoodIsHidden { get { return false; } }
        public static float EditRound { get { return 8f; } }
        public static float EditStrokeWidth { get { return 0f; } }
        public static int SearchBGAngle { get { return 270; } }
        public static float SearchRound { get { return 8f; } }
        public static float SearchStrokeWidth { get { return 0f; } }
        public static bool FieldCaptionTextBold { get { return false; } }
        public static float FieldCaptionTextFontSize { get { return 13f; } }
        public static float FieldCaptionRound { get { return 10f; } }
        public static float FieldCaptionPaddingHorizontal { get { return 5f; } }
        public static float FieldCaptionPaddingVertical { get { return 5f; } }
        /// <summary>
        /// Like every flag above it, this single shared getter has no per-screen override here, so
        /// changing it affects all readers at once.
        /// </summary>
        public static bool BasketCountFooterVisible { get { return false; } }
        public static bool StartActivityStatusBarTextLight { get { return false; } }
        public static bool StatusBarTextLight { get { return false; } }

        /// <summary>
        /// The only settable member and the only one not fixed at build time. No value is stored in
        /// this class; each access goes to AppSettings.
        /// </summary>
        public static ConfigExternal External
        {
            // Calls AppSettings.GetConfigExternal on every read and caches nothing, so callers get
            // whatever that method returns at the moment of access.
            get
            {
                return AppSettings.GetConfigExternal();
            }
            // Passes the new value straight to AppSettings.UpdateConfigExternal. Storage, checks
            // and any handling of null belong to that method, not to this class.
            set
            {
                AppSettings.UpdateConfigExternal(value);
            }
        }
    }
}
