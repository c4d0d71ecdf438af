/*
 * Keeps the delivery app's client settings as typed static properties over a key-value shared
 * store: region, city, address, department and terminal selection, cached server configuration,
 * data revisions, card and bonus data, and an in-memory access token. Most properties read a key
 * with a default through Util and write it back on set, so every read reflects the last write.
 * Changing the region can change the city, and changing the city clears the address. Changing the
 * region, or changing the department while the order type is Delivery, reloads the active terminal
 * list and its duration maxima from DatabaseHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Java.Math;
using Newtonsoft.Json;
using RestSharp;
namespace DeliveryMobile
{
    /// <summary>
    /// Any property can be read or written at any time, since each getter falls back to a default
    /// when its key is absent. Dates are written with en-US formatting and read back with the same
    /// culture, and Guids are stored as strings.
    /// </summary>
    public static class AppSettings
    {
		public static string Version
		{
			get { return Util.GetSharedString("Version", string.Empty); }
			set { Util.SetSharedValue("Version", value); }
		}

		/// <summary>
		/// Takes the digits after the last dot of Version: "1.2.34" gives LastIndexOf 3, substring
		/// "34" and result 34. Without a dot LastIndexOf is -1, so the whole string is parsed and
		/// "7" gives 7. An empty version, or a tail that is not an integer, yields 0.
		/// </summary>
		public static int VersionCode
		{
			get
			{
				string version = Version;
				if (UtilShared.IsNull(version))
					return 0;
				try
				{
					return Convert.ToInt32(version.Substring(version.LastIndexOf('.') + 1));
				}
				catch
				{
					return 0;
				}
			}
		}

		public static string OrganizationPhone
		{
			get
			{
				return Util.GetSharedString("OrganizationPhone", string.Empty);
			}
			set
			{
				Util.SetSharedValue("OrganizationPhone", value);
			}
		}

		public static bool IsRegionMulty
		{
			get { return Util.GetSharedBoolean("IsRegionMulty", false); }

			set { Util.SetSharedValue("IsRegionMulty", value); }
		}

		/// <summary>
		/// The setter is private, so the region changes only through UpdateRegion, which also keeps
		/// the city, order type and terminals consistent with it.
		/// </summary>
		public static string Region
		{
			get { return Util.GetSharedString("Region", string.Empty); }
			private set { Util.SetSharedValue("Region", value); }
		}

		/// <summary>
		/// Resets the active order type, stores the region and reloads the active terminals on
		/// every call, even when the region is unchanged. It reselects the city only when the
		/// region actually changes.
		/// </summary>
		public static async Task UpdateRegion(string region)
		{
			// Comparing against the stored Region works only because Region is written later in
			// this method; the city list is reloaded only for a new region.
			if (Region != region)
			{
				List<City> cityList = DatabaseHelper.GetCityList(region);
				IsCityMulty = cityList != null && cityList.Count > 1;

				// Keeps the current city when it also exists in the new region's list, so an
				// unchanged city id leaves the address untouched in UpdateCity.
				if (CityId != Guid.Empty && cityList != null && cityList.Any(x => x.Id == CityId))
				{
					UpdateCity(CityId, cityList.Where(x => x.Id == CityId).FirstOrDefault()?.Name);
				}
				else
				{
					// Otherwise falls back to the region's first city. With a null or empty list
					// this passes Guid.Empty and a null name, and UpdateCity then clears the
					// address if a city had been set.
					UpdateCity(cityList?.FirstOrDefault()?.Id ?? Guid.Empty, cityList?.FirstOrDefault()?.Name);
				}
			}
			OrderTypeActive = OrderTypeEnum.None;

			Region = region;
			// Region is passed explicitly and has already been stored, so the terminal reload and
			// any later reads of Region agree.
			await UpdateTerminalIdActiveListAsync(region);
		}

		/// <summary>
		/// Reading parses the stored string with new Guid. An unset key yields the string of
		/// Guid.Empty, so an unselected city reads as Guid.Empty.
		/// </summary>
		public static Guid CityId
		{
			get { return new Guid(Util.GetSharedString("CityId", Guid.Empty.ToString())); }
			private set { Util.SetSharedValue("CityId", value.ToString()); }
		}

		/// <summary>
		/// The stored id must be compared before it is overwritten. Assigning CityId first would
		/// make the comparison always equal, and a stale address from the old city would survive.
		/// </summary>
		public static void UpdateCity(Guid cityId, string cityName)
		{
			if (CityId != cityId)
			{
				AddressId = Guid.Empty;
				AddressName = string.Empty;
			}
			CityId = cityId;
			CityName = cityName;
		}

		public static bool IsCityMulty
		{
			get { return Util.GetSharedBoolean("IsCityMulty", false); }

			set { Util.SetSharedValue("IsCityMulty", value); }
		}

		public static string CityName
		{
			get { return Util.GetSharedString("CityName", string.Empty); }
			private set { Util.SetSharedValue("CityName", value); }
		}

		public static Guid AddressId
		{
			get { return new Guid(Util.GetSharedString("AddressId", Guid.Empty.ToString())); }

			set { Util.SetSharedValue("AddressId", value.ToString()); }
		}

		public static string AddressName
		{
			get { return Util.GetSharedString("AddressName", string.Empty); }
			set { Util.SetSharedValue("AddressName", value); }
		}

		public static bool OwnerIsInit
		{
			get { return Util.GetSharedBoolean("OwnerIsInit", false); }

			set { Util.SetSharedValue("OwnerIsInit", value); }
		}


		public static string OwnerPhone
		{
			get { return Util.GetSharedString("OwnerPhone", string.Empty); }
			set { Util.SetSharedValue("OwnerPhone", value); }
		}

		/// <summary>
		/// Prepends the literal "+7" to the stored OwnerPhone. An empty phone therefore yields just
		/// "+7".
		/// </summary>
		public static string OwnerPhoneFull
		{
			get { return "+7" + OwnerPhone; }
		}

		public static string OwnerName
		{
			get { return Util.GetSharedString("OwnerName", string.Empty); }
			set { Util.SetSharedValue("OwnerName", value); }
		}

		public static string OrderComment
		{
			get { return Util.GetSharedString("orderComment", string.Empty); }
			set { Util.SetSharedValue("orderComment", value); }
		}

		public static bool OwnerIsAccepted
		{
			get { return Util.GetSharedBoolean("OwnerIsAccepted", false); }
			set { Util.SetSharedValue("OwnerIsAccepted", value); }
		}

		public static bool ArchiveIsload
		{
			get { return Util.GetSharedBoolean("ArchiveIsload", false); }

			set { Util.SetSharedValue("ArchiveIsload", value); }
		}

		public static bool DbIsInit
		{
			get { return Util.GetSharedBoolean("DbIsInit", false); }

			set { Util.SetSharedValue("DbIsInit", value); }
		}

		public static bool StartAppWithoutInternet
		{
			get { return Util.GetSharedBoolean("startAppWithoutInternet", false); }

			set { Util.SetSharedValue("startAppWithoutInternet", value); }
		}


		public static bool IsRefreshImage
		{
			get { return Util.GetSharedBoolean("IsRefreshImage", false); }

			set { Util.SetSharedValue("IsRefreshImage", value); }
		}

		public static int ImageSizeFull
		{
			get { return Convert.ToInt16(Util.GetSharedString("ImageSizeFull", 0.ToString())); }

			set { Util.SetSharedValue("ImageSizeFull", value.ToString()); }
		}

		/// <summary>
		/// Sizes are stored as strings and parsed with Convert.ToInt16. The defaults are 0 for
		/// full, 150 for medium and 64 for small; a stored value outside the Int16 range throws on
		/// read.
		/// </summary>
		public static int ImageSizeMedium
		{
			get { return Convert.ToInt16(Util.GetSharedString("ImageSizeMedium", 150.ToString())); }

			set { Util.SetSharedValue("ImageSizeMedium", value.ToString()); }
		}

		public static int ImageSizeSmall
		{
			get { return Convert.ToInt16(Util.GetSharedString("ImageSizeSmall", 64.ToString())); }

			set { Util.SetSharedValue("ImageSizeSmall", value.ToString()); }
		}

		/// <summary>
		/// Итсоия ТОЛЬКО для API N18-09-2018
		/// </summary>
		public static bool IsQuestionAuthorizeFirstLoad
		{
			get { return Util.GetSharedBoolean("IsQuestionAuthorizeFirstLoad", true); }
			set { Util.SetSharedValue("IsQuestionAuthorizeFirstLoad", value); }
		}

		public static string OrganizationLogoUrl
		{
			get { return Util.GetSharedString("OrganizationLogoUrl", string.Empty); }
			set { Util.SetSharedValue("OrganizationLogoUrl", value); }
		}

		public static bool IsMenuWithAction
		{
			get { return Util.GetSharedBoolean("IsMenuWithAction", false); }
			set { Util.SetSharedValue("IsMenuWithAction", value); }
		}

		/// <summary>
		/// The setter is private; UpdateDepartmentAsync is the only writer here, so terminal data
		/// is refreshed together with the department.
		/// </summary>
		public static Guid DepartmentIdActive
		{
			get { return new Guid(Util.GetSharedString("DepartmentIdActive", Guid.Empty.ToString())); }
			private set { Util.SetSharedValue("DepartmentIdActive", value.ToString()); }
		}

		/// <summary>
		/// Setting the same id again returns at once without touching terminals.
		/// </summary>
		public static async Task UpdateDepartmentAsync(Guid id)
		{
			if (DepartmentIdActive == id)
				return;

			DepartmentIdActive = id;
			// Terminals are reloaded only in Delivery mode. In other modes the stored terminal
			// list keeps the previous department's values until the next region or department
			// update.
			if (OrderTypeActive == OrderTypeEnum.Delivery)
				await UpdateTerminalIdActiveListAsync(Region);
		}

		/// <summary>
		/// Loads the region's terminals for the active department, drops those with
		/// IsOrderProhibited set, and stores their ids plus two maxima. With no region, or no
		/// usable terminals, the list is stored as null and both maxima as 0.
		/// </summary>
		private static async Task UpdateTerminalIdActiveListAsync(string region)
		{
			if (UtilShared.IsNull(region))
			{
				TerminalIdActiveList = null;
				return;
			}
			List<DeliveryTerminal> terminalList = await DatabaseHelper.GetTerminalListAsync(region, DepartmentIdActive);
			// A null list from the database stays null through the null-conditional chain and
			// falls into the clearing branch below.
			List<DeliveryTerminal> terminalListActive = terminalList?.Where(t => t.IsOrderProhibited == false)?.ToList();
			if (terminalListActive != null && terminalListActive.Count > 0)
			{
				TerminalIdActiveList = terminalListActive.Select(t => t.Id).ToList();
                // Only terminals with at least one opening-hours entry count. Each contributes its
                // largest DeliveryDurationInMinutes, then the largest of those wins: durations
                // {40, 60} and {45} give 60. The Any check stops Max from throwing on an empty
                // sequence.
                if (terminalListActive.Any(t => t.OpeningHours != null && t.OpeningHours.Any()))
				    DeliveryDurationInMinuteMax = terminalListActive.Where(t => t.OpeningHours != null && t.OpeningHours.Any()).Select(t => t.OpeningHours.Select(o=>o.DeliveryDurationInMinutes).Max()).Max(); 
				else
                    DeliveryDurationInMinuteMax = 0;
                // Covers all active terminals, unlike the delivery maximum: values 20, 35 and 30
                // give 35. The list is known to be non-empty here, so Max cannot throw.
                SelfServiceDurationInMinuteMax = terminalListActive.Select(t => t.SelfServiceDurationInMinutes).Max();
            }
            else
			{
				TerminalIdActiveList = null;
				DeliveryDurationInMinuteMax = 0;
				SelfServiceDurationInMinuteMax = 0;
			}
		}

		/// <summary>
		/// Stored as a JSON array of Guids. An empty stored string and unparsable JSON both read as
		/// null. Setting null writes the JSON literal "null", which also deserializes to null.
		/// </summary>
		public static List<Guid> TerminalIdActiveList
		{
			get
			{
				string temp = Util.GetSharedString("TerminalIdActive", string.Empty);
				if (temp == string.Empty)
					return null;
				try
				{
					return JsonConvert.DeserializeObject<List<Guid>>(temp);
				}
				catch
				{
					return null;
				}
			}
			set { Util.SetSharedValue("TerminalIdActive", JsonConvert.SerializeObject(value)); }
		}

        /// <summary>
        /// Persisted as a decimal and truncated to int on read. Only
        /// UpdateTerminalIdActiveListAsync writes it.
        /// </summary>
        public static int DeliveryDurationInMinuteMax
        {
            get { return (int)Util.GetSharedDecimal("deliveryDurationInMinuteMax", 0); }
            private set { Util.SetSharedValue("deliveryDurationInMinuteMax", (decimal)value); }
        }

        public static int SelfServiceDurationInMinuteMax
        {
            get { return (int)Util.GetSharedDecimal("selfServiceDurationInMinuteMax", 0); }
            private set { Util.SetSharedValue("selfServiceDurationInMinuteMax", (decimal)value); }
        }

        public static bool IsDepartmentMulty
		{
			get { return Util.GetSharedBoolean("IsDepartmentMulty", false); }

			set { Util.SetSharedValue("IsDepartmentMulty", value); }
		}

		/// <summary>
		/// The ShowUserAgreement flag defaults to true, so normally the stored text is returned, or
		/// an empty string when none is stored.
		/// </summary>
		public static string UserAgreement
		{
			get
			{
				bool val = Util.GetSharedBoolean("ShowUserAgreement", true);
				// A false flag is consumed on a single read. The key is removed, so the next read
				// sees the default true and returns the stored text. This read returns the
				// agreement from AppConfig.External instead, which is null when External is null.
				if (!val)
				{
					Util.RemoveKey("ShowUserAgreement");
					return AppConfig.External?.UserAgreement;
				}
				return Util.GetSharedString("UserAgreement", null) ?? string.Empty;
			}
			set { Util.SetSharedValue("UserAgreement", value); }
		}

		/// <summary>
		/// Persisted as a decimal, then narrowed with Convert.ToInt16 and cast to the enum. An
		/// unset key reads as the enum value with number 0.
		/// </summary>
		public static OrderTypeEnum OrderTypeActive
		{ 
			get { return (OrderTypeEnum)Convert.ToInt16(Util.GetSharedDecimal("orderTypeActive", 0)); }
			set { Util.SetSharedValue("orderTypeActive", (Decimal)value); }
		}

        public static string Locale
        {
            get { return Util.GetSharedString("locale", "ru"); }
            set { Util.SetSharedValue("locale", value); }
        }

        public static string PushTokenLocal
        {
            get { return Util.GetSharedString("pushTokenLocal", string.Empty); }
            set { Util.SetSharedValue("pushTokenLocal", value); }
        }

        public static string PushTokenServer
        {
            get { return Util.GetSharedString("pushTokenServer", string.Empty); }
            set { Util.SetSharedValue("pushTokenServer", value); }
        }

        public static string PromoCode
        {
            get { return Util.GetSharedString("promoCode", string.Empty); }
            set { Util.SetSharedValue("promoCode", value); }
        }

        /// <summary>
        /// URL картинки заставки
        /// </summary>
        public static string SplashScreenUrl
	    {
            get { return Util.GetSharedString("splashScreenUrl", string.Empty); }
            set { Util.SetSharedValue("splashScreenUrl", value); }
        }

        /// <summary>
        ///  URL картинки промо-акции «Оплата наличными, со сдачей с 1000 руб.»
        /// </summary>
        public static string PaymentCashPromoImageUrl
        {
            get { return Util.GetSharedString("paymentCashPromoImageUrl", string.Empty); }
            set { Util.SetSharedValue("paymentCashPromoImageUrl", value); }
        }

        /// <summary>
        /// URL картинки промо-акции «Оплата картой курьеру, со сдачей с 1000 руб.»
        /// </summary>
        public static string PaymentCardCourierPromoImageUrl
        {
            get { return Util.GetSharedString("paymentCardCourierPromoImageUrl", string.Empty); }
            set { Util.SetSharedValue("paymentCardCourierPromoImageUrl", value); }
        }

        /// <summary>
        /// URL картинки промо-акции «Оплата картой онлайн, сдача не нужна»
        /// </summary>
        public static string PaymentCardOnlinePromoImageUrl
        {
            get { return Util.GetSharedString("paymentCardOnlinePromoImageUrl", string.Empty); }
            set { Util.SetSharedValue("paymentCardOnlinePromoImageUrl", value); }
        }

        /// <summary>
	    /// Время последнего обновления статусов
	    /// </summary>
	    public static DateTime OrderListStatusLastUpdate
		{
			get
			{
				// Written in en-US format, so reading parses with the same culture. Any value that
				// fails to parse reads as DateTime.MinValue.
				string temp = Util.GetSharedString("orderListStatusLastUpdate", DateTime.MinValue.ToShortDateString());
				try
				{
					return Convert.ToDateTime(temp, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
			set { Util.SetSharedValue("orderListStatusLastUpdate", value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"))); }
		}

		/// <summary>
		/// Производить ли подгрузку оповещений
		/// </summary>
		public static bool IsDownloadNotification
		{
			get { return true; }

			set { Util.SetSharedValue("isDownloadNotification", value); }
		}


	    public static bool IsFeedbackAfterOrderSend
	    {
		    get { return Util.GetSharedBoolean("isFeedbackAfterOrderSend", false); }
		    set { Util.SetSharedValue("isFeedbackAfterOrderSend", value); }
	    }

		/// <summary>
		/// Returns the cached server configuration as deserialized from JSON. Any exception during
		/// deserialization returns null, so callers must handle a missing configuration.
		/// </summary>
		public static ConfigExternal GetConfigExternal()
		{
			try
			{
				return JsonConvert.DeserializeObject<ConfigExternal>(Util.GetSharedString("configExternal", Guid.Empty.ToString()));
			}
			catch
			{
                return null;
			}
		}

		/// <summary>
		/// Saving a configuration resets the download failure counter to 0 and stamps
		/// ConfigExternalLastUpdate with the current time. configEx is dereferenced after it is
		/// stored, so a non-null argument is expected.
		/// </summary>
		public static void UpdateConfigExternal(ConfigExternal configEx)
		{
			ConfigDownloadFailCount = 0;
			ConfigExternalLastUpdate = DateTime.Now;
			Util.SetSharedValue("configExternal", JsonConvert.SerializeObject(configEx));
			// When the server no longer requires an order type, any previously chosen type is
			// cleared to None.
			if (!configEx.OrderTypeRequired)
				OrderTypeActive = OrderTypeEnum.None;
		}



		/// <summary>
		/// An unset counter reads as AppConfig.External.DownloadFailMax, so it starts at the
		/// maximum until UpdateConfigExternal resets it to 0. The string is parsed with
		/// Convert.ToInt16.
		/// </summary>
		public static int ConfigDownloadFailCount
		{
			get { return Convert.ToInt16(Util.GetSharedString("configDownloadFailCount", AppConfig.External.DownloadFailMax.ToString())); }

			set { Util.SetSharedValue("configDownloadFailCount", value.ToString()); }
		}

		/// <summary>
		/// Последнее воемя обновления Конфигурации клиента для сервера
		/// </summary>
		public static DateTime ConfigExternalLastUpdate
		{
			get
			{
				string temp = Util.GetSharedString("configExternalLastUpdate", DateTime.MinValue.ToShortDateString());
				try
				{
					return Convert.ToDateTime(temp, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
			private set { Util.SetSharedValue("configExternalLastUpdate", value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"))); }
		}

		/// <summary>
		/// Ревизия данных клиента, выполняющих обновление версии.
		/// При запуске сравниваем тек.данные с данными в ревизиях к каждой версии.
		/// Если установленных данных меньше, то поулчаем обновление версии
		/// </summary>
		public static RevisionState RevisionClient
		{
			// Each read deserializes a new RevisionState. Changing its fields has no effect until
			// the Update extension writes the whole object back.
			get
			{
				try
				{
					// Newtonsoft returns null for an empty string, so an unset key becomes a fresh
					// RevisionState. Malformed JSON does too, through the catch.
					return JsonConvert.DeserializeObject<RevisionState>(Util.GetSharedString("revisionClient", string.Empty)) ?? new RevisionState();
				}
				catch
				{
					return new RevisionState();
				}
			}
		}

		/// <summary>
		/// Decides per data kind whether local data must be reloaded by comparing the client's
		/// stored revision with the server's. A null client state forces a reload, and a null
		/// server state (with a non-null client) never does.
		/// </summary>
		public static bool IsNeedUpdate(this RevisionState revisionClient, RevisionType revisionType)
		{
			RevisionState revisionServer = AppConfig.External.RevisionServer;
			if (revisionClient == null)
				return true;
			if (revisionServer == null)
				return false;

			switch (revisionType)
			{
				case RevisionType.CityList:
					{
						// A client revision of 0 means the data was never loaded, so it wins over
						// everything, even a server value of 0. Client 3 against server 5 gives
						// true; client 5 against server 5 gives false.
						if (revisionClient.CityList == 0)
							return true;
						if (revisionServer.CityList == 0)
							return false;

						return revisionClient.CityList < revisionServer.CityList;
					}

				case RevisionType.StreetList:
					{
						if (revisionClient.StreetList == 0)
							return true;
						if (revisionServer.StreetList == 0)
							return false;

						return revisionClient.StreetList < revisionServer.StreetList;
					}
				case RevisionType.Nomenclature:
					{
						if (revisionClient.Nomenclature == 0)
							return true;
						if (revisionServer.Nomenclature == 0)
							return false;

						return revisionClient.Nomenclature < revisionServer.Nomenclature;
					}
				case RevisionType.TerminalList:
					{
						if (revisionClient.TerminalList == 0)
							return true;
						if (revisionServer.TerminalList == 0)
							return false;

						return revisionClient.TerminalList < revisionServer.TerminalList;
					}
				case RevisionType.OrganizationInfo:
					{
						if (revisionClient.OrganizationInfo == 0)
							return true;
						if (revisionServer.OrganizationInfo == 0)
							return false;

						return revisionClient.OrganizationInfo < revisionServer.OrganizationInfo;
					}

				case RevisionType.StopList:
					{
						if (revisionClient.StopList == 0)
							return true;
						if (revisionServer.StopList == 0)
							return false;

						return revisionClient.StopList < revisionServer.StopList;
					}

				case RevisionType.PaymentTypeList:
					{
						if (revisionClient.PaymentTypeList == 0)
							return true;
						if (revisionServer.PaymentTypeList == 0)
							return false;

						return revisionClient.PaymentTypeList < revisionServer.PaymentTypeList;
					}

				case RevisionType.WorkBreakList:
					{
						if (revisionClient.WorkBreakList == 0)
							return true;
						if (revisionServer.WorkBreakList == 0)
							return false;

						return revisionClient.WorkBreakList < revisionServer.WorkBreakList;
					}

				case RevisionType.ActionList:
					{
						if (revisionClient.ActionList == 0)
							return true;
						if (revisionServer.ActionList == 0)
							return false;

						return revisionClient.ActionList < revisionServer.ActionList;
					}

				case RevisionType.DeliveryIntervalList:
					{
						if (revisionClient.DeliveryIntervalList == 0)
							return true;
						if (revisionServer.DeliveryIntervalList == 0)
							return false;

						return revisionClient.DeliveryIntervalList < revisionServer.DeliveryIntervalList;
					}

				// A revision type not listed above always requests a reload.
				default:
					return true;
			}
		}

		/// <summary>
		/// Writes the revision for one data kind into the passed state, then persists the whole
		/// state as JSON. An unlisted type changes nothing but still rewrites the stored state.
		/// </summary>
		public static void Update(this RevisionState revisionClient, RevisionType revisionType, int revision)
		{
			switch (revisionType)
			{
				case RevisionType.CityList:
					{
						revisionClient.CityList = revision;
						break;
					}

				case RevisionType.StreetList:
					{
						revisionClient.StreetList = revision;
						break;
					}
				case RevisionType.Nomenclature:
					{
						revisionClient.Nomenclature = revision;
						break;
					}
				case RevisionType.TerminalList:
					{
						revisionClient.TerminalList = revision;
						break;
					}
				case RevisionType.OrganizationInfo:
					{
						revisionClient.OrganizationInfo = revision;
						break;
					}

				// A StopList revision also overwrites OrganizationInfo with the same number, so
				// later OrganizationInfo checks compare against that value.
				case RevisionType.StopList:
					{
						revisionClient.StopList = revision;
						revisionClient.OrganizationInfo = revision;
						break;
					}

				case RevisionType.PaymentTypeList:
					{
						revisionClient.PaymentTypeList = revision;
						break;
					}

				case RevisionType.WorkBreakList:
					{
						revisionClient.WorkBreakList = revision;
						break;
					}

				case RevisionType.ActionList:
					{
						revisionClient.ActionList = revision;
						break;
					}

				case RevisionType.DeliveryIntervalList:
					{
						revisionClient.DeliveryIntervalList = revision;
						break;
					}
			}
			Util.SetSharedValue("revisionClient", JsonConvert.SerializeObject(revisionClient));
		}

	   
		/** Время последней удачной попытки получения Конфигурации кленіта
		 * */
		public static DateTime StartSuccessLastDateTime
		{
			get
			{
				string temp = Util.GetSharedString("startLastDateTime", DateTime.MinValue.ToShortDateString());
				try
				{
					return Convert.ToDateTime(temp, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
			set { Util.SetSharedValue("startLastDateTime", value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US"))); }
		}

		/// <summary>
		/// On read, a value under the older key is first decrypted with DecryptRijndael. If that
		/// yields text, the old key is removed and the text is re-stored under the newer key with
		/// EncryptString, so the conversion happens once. Otherwise the newer key is decrypted with
		/// DecryptString.
		/// </summary>
		public static string OnlinePayCardHash
		{
			get
			{
				string hash = Util.GetSharedString("onlinePayCardHash", string.Empty);
                if (UtilShared.IsNotNull(hash))
                {
                    string hashDecrypt = AesCrypt.DecryptRijndael(hash);
                    if (UtilShared.IsNotNull(hashDecrypt))
                    {
                        Util.RemoveKey("onlinePayCardHash");
                        Util.SetSharedValue("onlinePayCardHashEncrypt", AesCrypt.EncryptString(hashDecrypt));
                        return hashDecrypt;
                    }
                }
                // Reached when the older key is absent or did not decrypt to a non-empty string.
                return AesCrypt.DecryptString(Util.GetSharedString("onlinePayCardHashEncrypt", string.Empty));
			}
			set
			{
                // The setter stores the value through EncryptString.
                Util.SetSharedValue("onlinePayCardHashEncrypt", AesCrypt.EncryptString(value));
			}
		}

        /// <summary>
        /// Признак сохранения данных карты (номер карты, ребил айди, банк) или нет
        /// </summary>
		public static bool CardOnlineSave
        {
            get { return Util.GetSharedBoolean("cardOnlineSave", true); }
            set { Util.SetSharedValue("cardOnlineSave", value); }
        }

		/// <summary>
		/// Последний сохраненный номер карты
		/// </summary>
		public static string CardOnlinePanLast
        {
            // Follows the same one-time move as OnlinePayCardHash, from cardOnlinePanHashLast to
            // cardOnlinePanEncryptLast.
            get
            {
                string hash = Util.GetSharedString("cardOnlinePanHashLast", string.Empty);
                if (UtilShared.IsNotNull(hash))
                {
                    string hashDecrypt = AesCrypt.DecryptRijndael(hash);
                    if (UtilShared.IsNotNull(hashDecrypt))
                    {
                        Util.RemoveKey("cardOnlinePanHashLast");
                        Util.SetSharedValue("cardOnlinePanEncryptLast", AesCrypt.EncryptString(hashDecrypt));
                        return hashDecrypt;
                    }
                }
                return AesCrypt.DecryptString(Util.GetSharedString("cardOnlinePanEncryptLast", string.Empty));
            }
            set
            {
                Util.SetSharedValue("cardOnlinePanEncryptLast", AesCrypt.EncryptString(value));
            }
        }

		/// <summary>
		/// Последний сохраненный ребил айди
		/// </summary>
		public static string CardOnlineRebillIdLast
        {
            // Follows the same one-time move as OnlinePayCardHash, from cardOnlineRebillIdHashLast
            // to cardOnlineRebillIdEncryptLast.
            get
            {
                string hash = Util.GetSharedString("cardOnlineRebillIdHashLast", string.Empty);
                if (UtilShared.IsNotNull(hash))
                {
                    string hashDecrypt = AesCrypt.DecryptRijndael(hash);
                    if (UtilShared.IsNotNull(hashDecrypt))
                    {
                        Util.RemoveKey("cardOnlineRebillIdHashLast");
                        Util.SetSharedValue("cardOnlineRebillIdEncryptLast", AesCrypt.EncryptString(hashDecrypt));
                        return hashDecrypt;
                    }
                }
                return AesCrypt.DecryptString(Util.GetSharedString("cardOnlineRebillIdEncryptLast", string.Empty));
            }
            set
            {
                Util.SetSharedValue("cardOnlineRebillIdEncryptLast", AesCrypt.EncryptString(value));
            }
        }

		/// <summary>
		/// Последний сохраненный банк
		/// </summary>
		public static OnlinePayType CardOnlineBankLast
		{
			// Stored as an int and cast to the enum. An unset key gives the value with number 0.
			get { return (OnlinePayType) Util.GetSharedInt("cardOnlineBankLast", 0); }
			set { Util.SetSharedValue("cardOnlineBankLast", (int)value); }
		}

		/// <summary>
		/// Groups the bonus program's user data under its own keys. Logout removes these keys
		/// together with the saved card data.
		/// </summary>
		public static class BonusSystem
		{
			/// <summary>
			/// Reads true only when the stored flag is set, AppConfig.External exists and it
			/// reports BonusAvailable. Setting true therefore does not guarantee that the next read
			/// is true.
			/// </summary>
			public static bool IsBonusWalletAvailable
			{
				get => Util.GetSharedBoolean("isPaymentTypeINET", false) && AppConfig.External != null && AppConfig.External.BonusAvailable;
				set => Util.SetSharedValue("isPaymentTypeINET", value);
			}

			public static System.Guid CustomerId
			{
				get { return new Guid(Util.GetSharedString("platiusUserId", Guid.Empty.ToString())); }
				set { Util.SetSharedValue("platiusUserId", value.ToString()); }
			}

			public static string UserCardNumber
			{
				get { return Util.GetSharedString("userCardNumber", string.Empty); }
				set { Util.SetSharedValue("userCardNumber", value); }
			}

			public static string Email
			{
				get => Util.GetSharedString("platiusEmail", string.Empty);
				set => Util.SetSharedValue("platiusEmail", value);
			}

			/// <summary>
			/// Returns null when UtilShared.IsNull reports the stored text as missing or when it
			/// fails to parse with en-US. Setting null removes the key instead of storing an empty
			/// value.
			/// </summary>
			public static DateTime? Birthday
			{
				get
				{
					var temp = Util.GetSharedString("platiusBirthday", DateTime.MinValue.ToShortDateString());

					if (UtilShared.IsNull(temp))
						return null;
					try
					{
						return Convert.ToDateTime(temp, System.Globalization.CultureInfo.GetCultureInfo("en-US"));
					}
					catch
					{
						return null;
					}
				}
				set
				{
					if (value.HasValue)
						Util.SetSharedValue("platiusBirthday", value.Value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-US")));
					else
						Util.RemoveKey("platiusBirthday");
				}
			}

			public static bool ShouldReceivePromoActionsInfo
			{
				get => Util.GetSharedBoolean("shouldReceivePromoActionsInfo", false);
				set => Util.SetSharedValue("shouldReceivePromoActionsInfo", value);
			}

			public static decimal BonusSum
			{
				get { return Util.GetSharedDecimal("platiusBonusSum", decimal.Zero); }
				set { Util.SetSharedValue("platiusBonusSum", value); }
			}
			public static string BonusRankName
			{
				get { return Util.GetSharedString("bonusRankName", string.Empty); }
				set { Util.SetSharedValue("bonusRankName", value); }
			}

			public static decimal BonusRankPercent
			{
				get { return Util.GetSharedDecimal("bonusRankPercent", decimal.Zero); }
				set { Util.SetSharedValue("bonusRankPercent", value); }
			}

			public static string WalletBalanceList
			{
				get { return Util.GetSharedString("walletBalanceList", string.Empty); }
				set { Util.SetSharedValue("walletBalanceList", value); }
			}

			/// <summary>
			/// Bonus data needs refreshing when more than five minutes have passed since the stored
			/// time. Storing false writes the current time, so a read 4 minutes later gives false
			/// and one 6 minutes later gives true.
			/// </summary>
			public static bool IsBonusRefreshRequired
			{
				get
				{
					var str = Util.GetSharedString("platiusBonusRefreshDatetime", string.Empty);
					// A stored DateTime.MaxValue string turns refreshing off until the value is
					// replaced.
					if (str == DateTime.MaxValue.ToString())
						return false;
					if (string.IsNullOrEmpty(str) || !DateTime.TryParse(str, out var temp))
						temp = DateTime.MinValue;
					// An empty or unparsable value falls back to DateTime.MinValue, which is
					// always more than five minutes ago and so always triggers a refresh.
					if ((DateTime.Now - temp).TotalMinutes > 5d)
						return true;
					return false;
				}
				// Setting true stores MinValue, so the next read reports that a refresh is
				// required. Writing and parsing both use the current culture.
				set => Util.SetSharedValue("platiusBonusRefreshDatetime", value ? DateTime.MinValue.ToString() : DateTime.Now.ToString());
			}

			/// <summary>
			/// Была ли ошибка при расчете начислений и списаний по заказу при перезагрузке настроек клиента 
			/// </summary>
			public static bool CalculationCheckinByOrderIsError1
            {
                get { return Util.GetSharedBoolean("calculationCheckinByOrderIsError", false); }
                set { Util.SetSharedValue("calculationCheckinByOrderIsError", value); }
            }

			/// <summary>
			/// Сумма начислений бонусов по заказу 
			/// </summary>
			public static decimal BonusByOrder1
			{
				get { return Util.GetSharedDecimal("platiusBonusByOrder", decimal.Zero); }
				set { Util.SetSharedValue("platiusBonusByOrder", value); }
			}
			/// <summary>
			/// Сумма списания оплаты  по заказу  
			/// </summary>
			public static decimal DiscountByOrder1
			{
				get { return Util.GetSharedDecimal("platiusDiscountByOrder", decimal.Zero); }
				set { Util.SetSharedValue("platiusDiscountByOrder", value); }
			}

			/// <summary>
			/// Флаг активности бонусной программы = есть идентификатор пользователя
			/// </summary>
			public static bool IsActive
			{
				// The program counts as active exactly when a customer id other than Guid.Empty is
				// stored; Logout removes that key, so IsActive reads false afterwards.
				get { return CustomerId != Guid.Empty; }
			}

			/// <summary>
			/// Clears the bonus account, saved online-card data, the archive-loaded flag, the
			/// owner's identity and the promo code. It then deletes the local history and address
			/// list and calls FirebaseShared.UpdatePushToken.
			/// </summary>
			public static void Logout()
			{
				Util.RemoveKey("platiusUserId");
				Util.RemoveKey("platiusToken");
				Util.RemoveKey("platiusEmail");
				Util.RemoveKey("platiusBirthday");
				Util.RemoveKey("platiusBonusSum");
				Util.RemoveKey("platiusBonusByOrder");
				Util.RemoveKey("platiusDiscountByOrder");
				Util.RemoveKey("platiusBonusRefreshDatetime");
				Util.RemoveKey("userCardNumber");
				Util.RemoveKey("userCardNumber");
				Util.RemoveKey("ArchiveIsload");
				Util.RemoveKey("onlinePayCardHash");
				Util.RemoveKey("onlinePayCardHashEncrypt");
				Util.RemoveKey("cardOnlineSave");
				Util.RemoveKey("cardOnlinePanHashLast");
				Util.RemoveKey("cardOnlinePanEncryptLast");
				Util.RemoveKey("cardOnlineRebillIdHashLast");
				Util.RemoveKey("cardOnlineRebillIdEncryptLast");
				Util.RemoveKey("cardOnlineBankLast");

				// Owner fields are reset through their setters, which write empty values rather
				// than removing the keys.
				OwnerPhone = string.Empty;
				OwnerName = string.Empty;
				PromoCode = null;
				DatabaseHelper.DeleteHistory();
				DatabaseHelper.DeleteAddressList();
				FirebaseShared.UpdatePushToken();
			}
		}

        public static class Delivery
		{

			/// <summary>
			/// Values are scaled on write: setting 30 stores "30000", which the getter returns
			/// unchanged as 30000. An unset key or a stored "0" reads as 60000.
			/// </summary>
			public static int RequestTimeout
			{
				get
				{
					string val = Util.GetSharedString("RequestTimeout", null);
					if (UtilShared.IsNull(val) || val == "0")
						val = 60000.ToString();
					return Convert.ToInt32(val);
				}

				// A set value of 0 stores "0", which the getter reports as 60000.
				set { Util.SetSharedValue("RequestTimeout", (value * 1000).ToString()); }
			}

            /// <summary>
            /// Токен для снижения запросов
            /// Действующий (не протухший и версия не старое
            /// </summary>
            public static string AccessTokenCash
            {
                get
                {
                    // The token lives only in memory on AppDelegate.Sender. It is returned only
                    // while its stored version equals the current VersionCode and the current time
                    // is before its expiry. With no Sender the expiry is MinValue, so the result
                    // is always empty.
                    if ((AppDelegate.Sender?.AccessTokenVersion ?? 0) != VersionCode)
                        return string.Empty;
                    else if (!(DateTime.Now < (AppDelegate.Sender?.AccessTokenExpired ?? DateTime.MinValue)))
                        return string.Empty;
                    else
                        return AppDelegate.Sender?.AccessToken ?? string.Empty;

                }
            }

            /// <summary>
            /// A lifeTime of 0, including the default, becomes 30 minutes. A null or empty token
            /// clears the cached values instead. Nothing happens when AppDelegate.Sender is null.
            /// </summary>
            public static void UpdateAccessTokenCash(string token, int lifeTime = 0)
            {
                if (lifeTime == 0)
                    lifeTime = 30;
                if (AppDelegate.Sender != null && UtilShared.IsNull(token))
                {
                    AppDelegate.Sender.AccessToken = string.Empty;
                    AppDelegate.Sender.AccessTokenVersion = 0;
                    AppDelegate.Sender.AccessTokenExpired = DateTime.MinValue;
                }
                else if (AppDelegate.Sender != null)
                {
                    AppDelegate.Sender.AccessToken = token;
                    // The token is tagged with the current VersionCode, so a change of Version
                    // makes AccessTokenCash return empty until a new token is stored.
                    AppDelegate.Sender.AccessTokenVersion = VersionCode;
                    AppDelegate.Sender.AccessTokenExpired = DateTime.Now.AddMinutes(lifeTime);
                }
            }

        }
    }
}
