/*
 * Central colour palette for the app's views: each static property returns a Color that
 * Util.ColorFromHex builds from a fixed hex string. Nothing is cached, so the string is parsed
 * again on every read. Callers choose a property by screen element and state (plain, Select,
 * Disable, or a 2 variant), so changing one string restyles every view that reads it. Many
 * properties repeat the same string as separate literals, so editing one leaves its twins
 * unchanged. Six-digit strings set only red, green and blue; eight-digit ones add a leading pair
 * that Android's #AARRGGBB notation reads as alpha.
 */
using Android.Graphics;
using Android.Views;

namespace DeliveryMobile 
{
    public static class AppColor
    {
		public static Color IconBackground
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// The leading 00 gives zero alpha under #AARRGGBB, so the tab bar background is fully
		/// transparent even though its RGB part matches DepartmentPanelBG and ListViewBG.
		/// </summary>
		public static Color TabBarBG
		{
			get { return Util.ColorFromHex("#00f5f5f6"); }
		}

		/// <summary>
		/// All eight digits are zero. ListViewBottomPanelText, ProductCategoryBG and
		/// SlidingMenuSelectBG use the same string.
		/// </summary>
		public static Color TabBarItem
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		/// <summary>
		/// Same RGB as BackButtonSelect and BasketPriceBG but with a 00 alpha pair, so editing
		/// those does not touch this value.
		/// </summary>
		public static Color TabBarItemSelect
		{
			get { return Util.ColorFromHex("#00f0c100"); }
		}

		public static Color StartActivityStatusBarBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color StartActivityBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color StartActivityTextVersion
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color StartActivityText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		/// <summary>
		/// Darker than the #fdcc05 used by the caption and buttons. ButtonOnTitleBG repeats this
		/// string, and MenuWalletBG carries the same RGB behind a 00 alpha pair.
		/// </summary>
		public static Color StatusBarBG
		{
			get { return Util.ColorFromHex("#f9b314"); }
		}

        /// <summary>
        /// CaptionBG and CaptionBG2 hold identical literals, as do most X and X2 pairs here apart
        /// from the back-button pairs. A change meant for both must be made twice.
        /// </summary>
        public static Color CaptionBG 
        {
            get { return Util.ColorFromHex("#fdcc05"); }
        }

        public static Color CaptionBG2
        {
			get { return Util.ColorFromHex("#fdcc05"); }
		}
			
		/// <summary>
		/// BackButtonSelect and BackButtonRightSelect2 are plain #f0c100. BackButtonSelect2 and
		/// BackButtonRightSelect use the same hue at alpha 0x50, which is 80 of 255 or about 31
		/// percent. The Right pair therefore reverses which of its two properties gets the
		/// translucent tint.
		/// </summary>
		public static Color BackButtonSelect
        {
            get { return Util.ColorFromHex("#f0c100"); }
        }

		public static Color BackButtonSelect2
		{
			get { return Util.ColorFromHex("#50f0c100"); }
		}

		public static Color BackButtonRightSelect
		{
			get { return Util.ColorFromHex("#50f0c100"); }
		}

		public static Color BackButtonRightSelect2
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		/// <summary>
		/// Both product back-button colours are gray #eeeeee at different alpha: 0xc4 (196/255,
		/// about 77 percent) for the background and 0x62 (98/255, about 38 percent) for the
		/// selected state. Selection therefore makes the button more see-through.
		/// </summary>
		public static Color BackButtonProductBG
		{
			get { return Util.ColorFromHex("#c4eeeeee"); }
		}

		public static Color BackButtonProductSelect
		{
			get { return Util.ColorFromHex("#62eeeeee"); }
		}

		public static Color CaptionText
        {
            get { return Util.ColorFromHex("#000000"); }
        }

		/// <summary>
		/// Red #bc0000 appears as a separate literal in more than a dozen properties: counts, tags,
		/// selected buttons, warnings and discounts. Recolouring it means editing each one.
		/// </summary>
		public static Color BasketCountBG
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color BasketCountBG2
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color BasketCountText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color BasketPriceBG
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		public static Color BasketPriceBG2
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		public static Color BasketPriceText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color BasketPriceStroke
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		public static Color DepartmentTagBG
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color DepartmentTagText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// Light gray #f5f5f6 is shared by DepartmentPanelBG, ListViewBG and ListViewBG2. The list
		/// view bottom panels below reuse it at partial alpha.
		/// </summary>
		public static Color DepartmentPanelBG
		{
			get { return Util.ColorFromHex("#f5f5f6"); }
		}

		public static Color DepartmentItemBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color DepartmentItemText
		{
			get { return Util.ColorFromHex("#000000"); }
		}
		
		public static Color ListViewBG
        {
            get { return Util.ColorFromHex("#f5f5f6"); }
        }
			
		public static Color ListViewBG2
		{
			get { return Util.ColorFromHex("#f5f5f6"); }
		}

		/// <summary>
		/// Alpha 0xf0 is 240 of 255, about 94 percent, so content behind the bottom panel shows
		/// through faintly. ListItemBottomPanelBG applies the same alpha to white.
		/// </summary>
		public static Color ListViewBottomPanelBG
        {
			get { return Util.ColorFromHex("#f0f5f5f6"); }
		}

		public static Color ListViewBottomPanelBG2
		{
			get { return Util.ColorFromHex("#f0f5f5f6"); }
		}

		public static Color ListViewBottomPanelText
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color ListItemBottomPanelBG
		{
			get { return Util.ColorFromHex("#f0ffffff"); }
		}

		public static Color ListItemBottomPanelBG2
		{
			get { return Util.ColorFromHex("#f0ffffff"); }
		}

		public static Color ActionViewBG
        {
			get { return Util.ColorFromHex("#fdcc05"); }
        }

		public static Color ActionCellBG
		{
			get { return Util.ColorFromHex("#00ffffff"); }
		}

		public static Color ActionNameText
        {
			get { return Util.ColorFromHex("#707070"); }
        }

		/// <summary>
		/// Unselected action indicators use white for both fill and border, and selected ones use
		/// red #bc0000 for both. In neither state does the border differ from the fill.
		/// </summary>
		public static Color ActionIndicatorBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ActionIndicatorBorder
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ActionIndicatorSelectBG
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ActionIndicatorSelectBorder
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ListItemCaptionText
        {
			get { return Util.ColorFromHex("#707070"); }
        }

        public static Color ListItemCaptionBG 
        {
            get { return Util.ColorFromHex("#00ffffff"); }
        }

		public static Color ListItemGroupBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// Item background, second background, stroke and separator are all #ffffff, matching
		/// ListItemGroupBG.
		/// </summary>
		public static Color ListItemBG
        {
			get { return Util.ColorFromHex("#ffffff"); }
        }

		public static Color ListItemBG2 
        {
			get { return Util.ColorFromHex("#ffffff"); }
        }

		public static Color ListItemStroke
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ListItemSeparatorBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ListItemPhotoEmptyBG
		{
			get { return Util.ColorFromHex("#fafafa"); }
		}

		public static Color ProductCategoryText
        {
			get { return Util.ColorFromHex("#000000"); }
        }

		public static Color ProductCategoryBG
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color ProductText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color DescriptionText
		{
			get { return Util.ColorFromHex("#707070"); }
		}

		/// <summary>
		/// Button list cells set BG, BG2, Text and Stroke for the normal state (#fdcc05 with black
		/// text) and the Select state (#bc0000 with white text). The Disable state gets only BG and
		/// BG2 (#dddddd), with no text or stroke colour of its own.
		/// </summary>
		public static Color ButtonListCellBG
        {
			get { return Util.ColorFromHex("#fdcc05"); }
        }

		public static Color ButtonListCellBG2
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color ButtonListCellText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color ButtonListCellStroke
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color Weight
		{
			get { return Util.ColorFromHex("#909090"); }
		}

		public static Color Price
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		/// <summary>
		/// Light blue #98d7ee for selected list items, outside the yellow and red used by buttons.
		/// </summary>
		public static Color ListItemSelectBG
        {
			get { return Util.ColorFromHex("#98d7ee"); }
        }

		public static Color ListItemSelectBG2 
        {
			get { return Util.ColorFromHex("#98d7ee"); }
        }

		public static Color ButtonListCellSelectBG
        {
			get { return Util.ColorFromHex("#bc0000"); }
        }

		public static Color ButtonListCellSelectBG2
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ButtonListCellSelectText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ButtonListCellSelectStroke
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ButtonListCellDisableBG
        {
			get { return Util.ColorFromHex("#dddddd"); }
        }

		public static Color ButtonListCellDisableBG2
		{
			get { return Util.ColorFromHex("#dddddd"); }
		}

		public static Color Count
        {
			get { return Util.ColorFromHex("#bc0000"); }
        }

		public static Color ModifierText
		{
			get { return Util.ColorFromHex("#1e88e5"); }
		}

		public static Color OrderExDescription
        {
			get { return Util.ColorFromHex("#233240"); }
        }

		public static Color ProductListFooterByCategoryFoodText
		{
			get { return Util.ColorFromHex("#434343"); }
		}

		/// <summary>
		/// Black at alpha 0x60 (96 of 255, about 38 percent), paired with white caption text.
		/// </summary>
		public static Color SlidingMenuCationBG
		{
			get { return Util.ColorFromHex("#60000000"); }
		}

		public static Color SlidingMenuCaptionText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// White at alpha 0x99 (153 of 255, 60 percent) dims the caption's secondary line relative
		/// to SlidingMenuCaptionText.
		/// </summary>
		public static Color SlidingMenuCaptionTextDesc
		{
			get { return Util.ColorFromHex("#99ffffff"); }
		}

		public static Color SlidingMenuText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// The select background is all zeros under #AARRGGBB, so a selected menu item differs
		/// visibly only through SlidingMenuSelectText's yellow #fdcc05.
		/// </summary>
		public static Color SlidingMenuSelectBG
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color SlidingMenuSelectText
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color SlidingMenuColumnBG
		{
			get { return Util.ColorFromHex("#20000000"); }
		}

		public static Color SlidingMenuBG
		{
			get { return Util.ColorFromHex("#00f1f1f1"); }
		}

		public static Color SlidingMenuDisabledText
		{
			get { return Util.ColorFromHex("#808080"); }
		}

		public static Color SlidingMenuCityDivider
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color MenuWalletBG
		{
			get { return Util.ColorFromHex("#00f9b314"); }
		}

		public static Color MenuWalletText
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color FormText
        {
			get { return Util.ColorFromHex("#000000"); }
        }

		public static Color FormBG
        {
			get { return Util.ColorFromHex("#ffffff"); }
        }

		public static Color FormBG2 
        {
            get { return Util.ColorFromHex("#ffffff"); }
        }

		public static Color FormTextListView
        {
			get { return Util.ColorFromHex("#000000"); }
        }

		public static Color FormGrayListView
		{
			get { return Util.ColorFromHex("#909090"); }
		}

		/// <summary>
		/// Normal buttons use yellow #fdcc05 for fill, second fill and stroke, with black text. The
		/// ButtonSelect properties switch all four to red #bc0000 fills and stroke with white text.
		/// </summary>
		public static Color ButtonBG
        {
			get { return Util.ColorFromHex("#fdcc05"); }
        }

		public static Color ButtonBG2
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color ButtonStroke
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color ButtonText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color ButtonSelectBG
        {
			get { return Util.ColorFromHex("#bc0000"); }
        }

		public static Color ButtonSelectBG2
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ButtonSelectText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ButtonSelectStroke
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		/// <summary>
		/// Disabled buttons keep the yellow hue at alpha 0x40 (64 of 255, 25 percent), giving a
		/// faded ButtonBG, while the text stays black.
		/// </summary>
		public static Color ButtonDisableBG
        {
			get { return Util.ColorFromHex("#40fdcc05"); }
        }

		public static Color ButtonDisableBG2 
        {
			get { return Util.ColorFromHex("#40fdcc05"); }
        }
			
		public static Color ButtonDisableText
        {
			get { return Util.ColorFromHex("#000000"); }
        }

		/// <summary>
		/// Title-bar buttons use the darker #f9b314, matching StatusBarBG, and switch to red
		/// #bc0000 with white text when selected.
		/// </summary>
		public static Color ButtonOnTitleBG
		{
			get { return Util.ColorFromHex("#f9b314"); }
		}

		public static Color ButtonOnTitleBG2
		{
			get { return Util.ColorFromHex("#f9b314"); }
		}

		public static Color ButtonOnTitleText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color ButtonOnTitleSelectBG
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ButtonOnTitleSelectBG2
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color ButtonOnTitleSelectText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ButtonSwitcherSelectBG
		{
			get { return Util.ColorFromHex("#fdcc05"); }
		}

		public static Color ButtonSwitcherSelectText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color ButtonSwitcherBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ButtonSwitcherText
		{
			get { return Util.ColorFromHex("#cc7904"); }
		}

		public static Color FloatingButtonBG
		{
			get { return Util.ColorFromHex("#00bc0000"); }
		}

		public static Color FloatingButtonText
		{
			get { return Util.ColorFromHex("#00ffffff"); }
		}

		public static Color WarningText
        {
			get { return Util.ColorFromHex("#bc0000"); }
        }

		/// <summary>
		/// Green #289448 for bonuses and red #bc0000 for discounts. The list-view and promocode
		/// variants carry a 00 alpha pair instead.
		/// </summary>
		public static Color Bonus
        {
			get { return Util.ColorFromHex("#289448"); }
        }

		public static Color BonusListView
		{
			get { return Util.ColorFromHex("#00ffffff"); }
		}

		public static Color Discount
        {
			get { return Util.ColorFromHex("#bc0000"); }
        }

		public static Color DiscountListView
		{
			get { return Util.ColorFromHex("#00bc0000"); }
		}

		public static Color DiscountByPromocode
		{
			get { return Util.ColorFromHex("#00bc0000"); }
		}

		public static Color DiscountByPromocodeListView
		{
			get { return Util.ColorFromHex("#00bc0000"); }
		}

		/// <summary>
		/// Card writes #2196F3 in uppercase, while OrderStatusCooked writes the same colour in
		/// lowercase; the two strings differ only in case.
		/// </summary>
		public static Color Card
		{
			get { return Util.ColorFromHex("#2196F3"); }
		}

		public static Color Link
        {
			get { return Util.ColorFromHex("#0277bd"); }
        }

		/// <summary>
		/// Link blue #0277bd at alpha 0x80, 128 of 255 or about 50 percent. LinkSelectBG has the
		/// same RGB behind a 00 alpha pair.
		/// </summary>
		public static Color LinkSelect
		{
			get { return Util.ColorFromHex("#800277bd"); }
		}

		public static Color LinkSelectBG
		{
			get { return Util.ColorFromHex("#000277bd"); }
		}

		public static Color LinkDisableText
		{
			get { return Util.ColorFromHex("#808080"); }
		}

		public static Color PopupBG
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color PopupBG2
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color ProductPhotoEmptyBG
		{
			get { return Util.ColorFromHex("#fafafa"); }
		}

		public static Color DescriptionOnCardText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color PhotoFullscreenBG
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		/// <summary>
		/// Edit fields use #f7f7f7 for both background and stroke, so the border matches the fill.
		/// Hint text is light gray #cccccc.
		/// </summary>
		public static Color EditBG
        {
			get { return Util.ColorFromHex("#f7f7f7"); }
        }

		public static Color EditHint
        {
			get { return Util.ColorFromHex("#cccccc"); }
        }

		public static Color EditStroke
        {
			get { return Util.ColorFromHex("#f7f7f7"); }
        }

		/// <summary>
		/// The search box uses #f0c100 for both backgrounds and the stroke, so the stroke equals
		/// the fill. The hint is a darker #b59a16.
		/// </summary>
		public static Color SearchBG
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		public static Color SearchBG2
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		public static Color SearchText
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color SearchHint
		{
			get { return Util.ColorFromHex("#b59a16"); }
		}

		public static Color SearchStroke
		{
			get { return Util.ColorFromHex("#f0c100"); }
		}

		/// <summary>
		/// The field caption background is the #f5f5f6 panel gray with a 00 alpha pair; caption
		/// text is gray #a1a1a1.
		/// </summary>
		public static Color FieldCaptionBG
        {
			get { return Util.ColorFromHex("#00f5f5f6"); }
        }

		public static Color FieldCaptionText
        {
			get { return Util.ColorFromHex("#a1a1a1"); }
        }

		/// <summary>
		/// Each order status has its own colour, in the order listed: red #f44336 for not sent,
		/// then green, orange, blue and purple, ending with gray #9e9e9e for closed.
		/// </summary>
		public static Color OrderStatusNotSent
		{
			get { return Util.ColorFromHex("#f44336"); }
		}

		public static Color OrderStatusNew
		{
			get { return Util.ColorFromHex("#4caf50"); }
		}

		public static Color OrderStatusCook
		{
			get { return Util.ColorFromHex("#fb8c00"); }
		}

		public static Color OrderStatusCooked
		{
			get { return Util.ColorFromHex("#2196f3"); }
		}

		public static Color OrderStatusTransfered
		{
			get { return Util.ColorFromHex("#673ab7"); }
		}

		public static Color OrderStatusClosed
		{
			get { return Util.ColorFromHex("#9e9e9e"); }
		}

		public static Color TerminalStatusAvailable
		{
			get { return Util.ColorFromHex("#8BC34A"); }
		}

		public static Color TerminalStatusNotAvailable
		{
			get { return Util.ColorFromHex("#F44336"); }
		}

		public static Color TerminalStatusUndefined
		{
			get { return Util.ColorFromHex("#909090"); }
		}

		public static Color IsSelfServiceTag
		{
			get { return Util.ColorFromHex("#bc0000"); }
		}

		public static Color IsSelfServiceTagText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		/// <summary>
		/// Every OrderTypeForm colour carries a 00 alpha pair, over yellow, black, red and white
		/// RGB values.
		/// </summary>
		public static Color OrderTypeFormBG
		{
			get { return Util.ColorFromHex("#00fdcc05"); }
		}

		public static Color OrderTypeFormText
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color OrderTypeFormItemBG
		{
			get { return Util.ColorFromHex("#00fdcc05"); }
		}

		public static Color OrderTypeFormItemText
		{
			get { return Util.ColorFromHex("#00000000"); }
		}

		public static Color OrderTypeFormItemSelectBG
		{
			get { return Util.ColorFromHex("#00bc0000"); }
		}

		public static Color OrderTypeFormItemSelectText
		{
			get { return Util.ColorFromHex("#00ffffff"); }
		}

		public static Color OrderTypeFormItemSelectDescription
		{
			get { return Util.ColorFromHex("#00ffffff"); }
		}

		/// <summary>
		/// Toasts use dark #282c32 with white text. The toast button is cyan #3adaff, and its
		/// pressed state is the same cyan at alpha 0x80, about 50 percent.
		/// </summary>
		public static Color ToastBG
		{
			get { return Util.ColorFromHex("#282c32"); }
		}

		public static Color ToastText
		{
			get { return Util.ColorFromHex("#ffffff"); }
		}

		public static Color Gray
		{
			get { return Util.ColorFromHex("#909090"); }
		}

		public static Color Black
		{
			get { return Util.ColorFromHex("#000000"); }
		}

		public static Color ButtonModifierBG
		{
			get { return Util.ColorFromHex("#828282"); }
		}

		public static Color ButtonModifierBG2
		{
			get { return Util.ColorFromHex("#828282"); }
		}

		public static Color ToastButtonText
		{
			get { return Util.ColorFromHex("#3adaff"); }
		}

		public static Color ToastButtonPressedText
		{
			get { return Util.ColorFromHex("#803adaff"); }
		}
	}
}
