/*
 * Builds and sends the order notification email for an organization. SendOrderEmail picks a
 * subject based on whether an order was created, then renders the body with GetBodyForEmail. It
 * delivers the result through ApiEmailWorker to the organization address, with a blind copy to
 * EmailServiceExternal. GetBodyForEmail produces a self-contained HTML page with two tables: one
 * for customer, delivery and payment details, and one for the ordered items with totals, discounts
 * and the amount still due. All settings are read from AppConfig.External at call time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Http;
using System.Threading.Tasks;

namespace DeliveryMobile
{
	public class EmailHelper
	{
		ApiEmailWorker emailWorker = null;

		public async Task<bool> SendOrderEmail(OrderRequest orderRequest, OrderInfo orderInfo)
		{
			// Without a recipient address nothing is built or sent and the method reports failure.
			if (string.IsNullOrEmpty(AppConfig.External.OrganizationEmail))
				return false;

			string subject;
			// The new-order subject is used when an order was created, or when none was but
			// SendOrderBiz is off or SendEmailAllOrderRequired is on. Only a missing order with
			// SendOrderBiz on and SendEmailAllOrderRequired off gets the failure subject.
			if (orderInfo != null || (orderInfo == null && ((!AppConfig.External.SendOrderBiz) || (AppConfig.External.SendEmailAllOrderRequired))))
				subject = "DeliveryMobile. Новый заказ доставки";
			else
				subject = "DeliveryMobile. Не удалось создать заказ";
			// The order number is appended only when one exists, so number 125 gives a subject
			// ending in " 125".
			if (orderInfo != null && !string.IsNullOrEmpty(orderInfo.Number))
				subject += " " + orderInfo.Number;
			string body = GetBodyForEmail(orderRequest, orderInfo);

			bool res = false;
			emailWorker = new ApiEmailWorker();
			// Any exception from the send path becomes a false result, so the caller only has to
			// handle the boolean.
			try
			{
				res = await emailWorker.SendAsync(AppConfig.External.OrganizationEmail, subject, body, null, AppConfig.External.EmailServiceExternal);
			}
			catch
			{
				res = false;
			}
			emailWorker = null;

			return res;
		}

		/// <summary>
		/// Returns a complete HTML document. orderRequest, its Order and its Customer are
		/// dereferenced without checks, while orderInfo may be null.
		/// </summary>
		public string GetBodyForEmail(OrderRequest orderRequest, OrderInfo orderInfo)
		{
			// Non-empty address parts are appended in a fixed order, each prefixed with a comma
			// and a short label, so City X with Home 5 and Floor 2 becomes "X, д. 5, эт. 2". When
			// City is empty the text starts with a comma.
			string addressDelivery = string.Empty;
			if (orderRequest.Order.Address != null)
			{
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.City))
					addressDelivery += orderRequest.Order.Address.City;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Street))
					addressDelivery += ", ул. " + orderRequest.Order.Address.Street;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Home))
					addressDelivery += ", д. " + orderRequest.Order.Address.Home;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Housing))
					addressDelivery += ", кор. " + orderRequest.Order.Address.Housing;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Apartment))
					addressDelivery += ", кв. " + orderRequest.Order.Address.Apartment;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Entrance))
					addressDelivery += ", под. " + orderRequest.Order.Address.Entrance;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Floor))
					addressDelivery += ", эт. " + orderRequest.Order.Address.Floor;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Doorphone))
					addressDelivery += ", домоф. " + orderRequest.Order.Address.Doorphone;
				if (!string.IsNullOrEmpty(orderRequest.Order.Address.Comment))
					addressDelivery += ", доп. " + orderRequest.Order.Address.Comment;
			}

			// A missing order or number shows a placeholder instead.
			string orderNumber = ((orderInfo != null && !string.IsNullOrEmpty(orderInfo.Number)) ? orderInfo.Number : "Без номера");


			// The payment type defaults to CASH and, when items exist, is chosen by priority: any
			// CASH item wins, then the configured online code, then CARD, then ROOM. A list
			// matching none of these stays CASH.
			string paymentType = "CASH";
			if (orderRequest.Order.PaymentItems != null && orderRequest.Order.PaymentItems.Count > 0)
			{
				if (orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == "CASH") >= 0)
					paymentType = "CASH";
				else if (orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode) >= 0)
					paymentType = AppConfig.External.OnlinePayTypeCode;
				else if (orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == "CARD") >= 0)
					paymentType = "CARD";
				else if (orderRequest.Order.PaymentItems.FindIndex(x => x.PaymentType.Code == "ROOM") >= 0)
					paymentType = "ROOM";
			}

			string htmlBodyInfo = "<b>Информация о заказе</b><table style='border:1px solid silver;border-collapse:collapse'>";
			// Customer-typed text (name, address, phone, comment) goes through
			// WebUtility.HtmlEncode, so characters such as < and & show as text instead of markup.
			htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>ФИО</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(WebUtility.HtmlEncode(orderRequest.Customer.Name));
			htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Номер заказа</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(orderNumber);
			// Self-service orders show the pickup restaurant in place of a delivery address.
			// Delivery orders show the address and, if known, the preparing restaurant.
			if (orderRequest.Order.IsSelfService)
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Самовывоз</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(orderRequest.DeliveryRestaurantName);
			}
			else
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Адрес доставки</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(WebUtility.HtmlEncode(addressDelivery));
				if (!string.IsNullOrEmpty(orderRequest.DeliveryRestaurantName))
					htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Точка приготовления</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(orderRequest.DeliveryRestaurantName);
			}
			htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Дата и время доставки</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(orderRequest.Order.Date);
			htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Контактный телефон</div>
								</td><td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat(WebUtility.HtmlEncode(orderRequest.Customer.Phone));
			// The online code is compared first. The bonus suffix is added only when bonuses are
			// enabled and the bonus amount is positive.
			if (paymentType == AppConfig.External.OnlinePayTypeCode)
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Способ оплаты</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat("Банковская карта" + (((orderRequest.IsBonus) && (orderRequest.Bonus > 0)) ? " + бонусы" : ""));
			}
			else if (paymentType == "CARD")
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Способ оплаты</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat("Банковской картой (курьеру)");
			}
			else if (paymentType == "CASH")
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Способ оплаты</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat("Наличными" + (((orderRequest.IsBonus) && (orderRequest.Bonus > 0)) ? " + бонусы" : ""));
			}
			else if (paymentType == "ROOM")
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Способ оплаты</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat("Списать на номер" + (((orderRequest.IsBonus) && (orderRequest.Bonus > 0)) ? " + бонусы" : ""));
			}
			else
			{
				htmlBodyInfo += @"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Способ оплаты</div></td>
								<td style='border:1px solid silver'><div style='padding:5px'>{0}</div></td>
							</tr>".ToFormat("Бонусами");
			}
			htmlBodyInfo += $@"<tr>
								<td style='border:1px solid silver'><div style='padding:5px'>Кол-во персон</div>
								</td><td style='border:1px solid silver'><div style='padding:5px'>{orderRequest.Order.PersonsCount}</div></td>
							</tr>";
			if (!string.IsNullOrEmpty(orderRequest.Order.Comment))
				htmlBodyInfo += @"<tr>
									<td style='border:1px solid silver'><div style='padding:5px'>Комментарий</div>
									</td><td style='border:1px solid silver'><font color='F44336'><div style='padding:5px'>{0}</div></font></td>
								</tr>".ToFormat(WebUtility.HtmlEncode(orderRequest.Order.Comment));
			htmlBodyInfo += "</table>";

			string htmlBodyOrderItem = "<br><b>Состав заказа</b>";
			htmlBodyOrderItem += "<table style='border:1px solid silver;border-collapse:collapse'>";
			htmlBodyOrderItem += @"<tr>
										<td style='border:1px solid silver'><div style='text-align:center;padding:5px'><b>{0}</b></div></td>
										<td style='border:1px solid silver'><div style='padding:5px'><b>Название</b></div></td>
										<td style='border:1px solid silver'><div style='text-align:center;padding:5px'><b>Кол-во</b></div></td>
										<td style='border:1px solid silver'><div style='padding:5px'><b>Сумма</b></div></td>
									</tr>".ToFormat("№");
			// Each item's line total is its Sum plus all modifier sums multiplied by Amount. For
			// example, Sum 300, Amount 2 and modifiers of 20 and 30 give 300 + 50 × 2 = 400. The
			// order total is the sum of these line totals.
			decimal orderSum = 0;
			if (orderRequest.Order.Items != null)
			{
				for (int i = 0; i < orderRequest.Order.Items.Count; i++)
				{
					OrderItem orderItem = orderRequest.Order.Items[i];
					string name = orderItem.Name;
					decimal sum = orderItem.Sum;
					if (orderItem.Modifiers != null && orderItem.Modifiers.Count > 0)
					{
						// Modifiers also appear in gray under the item name, as the text returned
						// by OrderItemModifier.GetModifierStr.
						name += @"<br><font color='gray'>{0}</font>".ToFormat(OrderItemModifier.GetModifierStr(orderItem.Modifiers, true));
						sum += orderItem.Modifiers.Sum(m => m.Sum) * orderItem.Amount;
					}

					// Rows are numbered from 1 and the amount is printed without decimals.
					htmlBodyOrderItem += @"<tr>
								<td style='vertical-align:top;border:1px solid silver'><div style='padding:5px'>{0}</div></td>
								<td style='vertical-align:top;border:1px solid silver'><div style='padding:5px'>{1}</div></td>
								<td style='vertical-align:top;border:1px solid silver'><div style='padding:5px'>{2}</div></td>
								<td style='vertical-align:top;border:1px solid silver'><div style='text-align:right;padding:5px'>{3}</div></td>
							</tr>".ToFormat((i + 1).ToString(), name, orderItem.Amount.ToString("0"), UtilShared.ToCurrencyStr(sum, true));
					orderSum += sum;
				}
			}
			htmlBodyOrderItem += $@"<tr>
										<td></td>
										<td></td>
										<td><div style='text-align:right;padding:5px'><font color='black'><b>Итого:</b></font></div></td>
										<td><div style='text-align:right;padding:5px'><font color='black'><b>{UtilShared.ToCurrencyStr(orderSum, true)}</b></font></div></td>
									</tr>";
			// A positive discount gets its own row, shown as discount+bonus=total when a bonus is
			// used. With no discount, a used bonus is shown alone.
			if (orderRequest.Discount > 0)
			{
				if (orderRequest.IsBonus && orderRequest.Bonus > 0)
				{
					htmlBodyOrderItem += $@"<tr>
												<td></td>
												<td></td>
												<td><div style='text-align:right;padding:5px'><font color='689F38'><b>Скидка+бонусы:</b></font></div></td>
												<td><div style='text-align:right;padding:5px'><font color='689F38'><b>{UtilShared.ToCurrencyStr(orderRequest.Discount, false)}+{UtilShared.ToCurrencyStr(orderRequest.Bonus, false)}={UtilShared.ToCurrencyStr(orderRequest.Discount + orderRequest.Bonus, true)}</b></font></div></td>
											</tr>";
				}
				else
				{
					htmlBodyOrderItem += $@"<tr>
												<td></td>
												<td></td>
												<td><div style='text-align:right;padding:5px'><font color='689F38'><b>Скидка:</b></font></div></td>
												<td><div style='text-align:right;padding:5px'><font color='689F38'><b>{UtilShared.ToCurrencyStr(orderRequest.Discount, true)}</b></font></div></td>
											</tr>";
				}
			}
			else if (orderRequest.IsBonus && orderRequest.Bonus > 0)
			{
				htmlBodyOrderItem += $@"<tr>
											<td></td>
											<td></td>
											<td><div style='text-align:right;padding:5px'><font color='689F38'><b>Оплачено бонусами:</b></font></div></td>
											<td><div style='text-align:right;padding:5px'><font color='689F38'><b>{UtilShared.ToCurrencyStr(orderRequest.Bonus, true)}</b></font></div></td>
										</tr>";
			}

			// An online-paid order with a payment id shows the online payment amount instead of an
			// amount due. An unconfirmed payment is flagged in red, and only a confirmed one adds
			// the paid marker.
			if (paymentType == AppConfig.External.OnlinePayTypeCode && !UtilShared.IsNull(orderRequest.OnlinePayOrderId))
			{
				// Only payment items with the online code are summed, so an online item of 800
				// beside a cash item of 200 shows 800.
				decimal onlinePaySum = orderRequest.Order.PaymentItems.Where(x => x.PaymentType.Code == AppConfig.External.OnlinePayTypeCode).Sum(y => y.Sum);
				if (orderRequest.IsOnlinePayConfirmed)
				{
					htmlBodyOrderItem += $@"<tr>
												<td></td>
												<td></td>
												<td><div style='text-align:right;padding:5px'><font color='2196F3'><b>Оплачено банковской картой:</b></font></div></td>
												<td><div style='text-align:right;padding:5px'><font color='2196F3'><b>{UtilShared.ToCurrencyStr(onlinePaySum, true)}</b></font></div></td>
											</tr>";
				}
				else
				{
					htmlBodyOrderItem += $@"<tr>
												<td></td>
												<td></td>
												<td><div style='text-align:right;padding:5px'><font color='F44336'><b>Оплачено банковской картой (платеж не подтвержден):</b></font></div></td>
												<td><div style='text-align:right;padding:5px'><font color='2196F3'><b>{UtilShared.ToCurrencyStr(onlinePaySum, true)}</b></font></div></td>
											</tr>";
				}
				if (orderRequest.IsOnlinePayConfirmed)
					htmlBodyOrderItem += $@"<tr>
											<td></td>
											<td></td>
											<td><div style='text-align:right;padding:5px'></div></td>
											<td><div style='text-align:right;padding:5px'><font color='F44336'><br><b>Заказ оплачен</b></font></div></td>
										</tr>";
			}
			else
			{
				// The amount due is the item total minus the discount and, when bonuses are
				// enabled, minus the bonus, so 1000 − 100 − 50 gives 850.
				htmlBodyOrderItem += $@"<tr>
											<td></td>
											<td></td>
											<td><div style='text-align:right;padding:5px'><font color='F44336'><br><b>К оплате:</b></font></div></td>
											<td><div style='text-align:right;padding:5px'><font color='F44336'><br><b>{UtilShared.ToCurrencyStr(orderSum - orderRequest.Discount - (orderRequest.IsBonus ? orderRequest.Bonus : 0), true)}</b></font></div></td>
										</tr>";
			}

			htmlBodyOrderItem += "</table>";
			// The footer names the platform and app version, and any RESTO error text is appended
			// HTML-encoded.
			htmlBodyOrderItem += $"<br>Версия ({AppConstant.PlatformName}): {AppSettings.VersionCode}";

			if (!string.IsNullOrEmpty(orderRequest.RestoException))
				htmlBodyOrderItem += $"<br>Описание ошибки (RESTO system): {WebUtility.HtmlEncode(orderRequest.RestoException)}";

			// Both tables are wrapped in a minimal HTML page with an inline base font.
			return "<html><head><title></title></head><body style='font-family:verdana,arial; font-size:13px;'>" + htmlBodyInfo + htmlBodyOrderItem + "</body></html>";
		}
	}
}
