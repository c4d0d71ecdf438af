/*
 * Sends an HTML email by trying each configured SMTP server in turn until one accepts the message
 * or the accumulated wait reaches the overall limit. SendAsync walks the server list and hands
 * each attempt to a nested EmailSender. EmailSender starts SmtpClient.SendAsync and then awaits a
 * cancellable delay. Its SendCompleted handler records success or failure and cancels that delay,
 * so the wait ends either on completion or on timeout. Failures and timeouts are also reported
 * through ApiDeliveryWorker.SendErrorNoThrowEmail, and the static Send creates a fresh worker for
 * each message.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace DeliveryMobile
{
	public class ApiEmailWorker
	{
		#region fields

		private const string className = "ApiEmailWorker";
		EmailSender emailSender = null;

		#endregion

		#region public

		public async Task<bool> SendAsync(string to, string subject, string body, string cc = null, string bcc = null)
		{
			// Falls back to the built-in default configuration when none is loaded; an empty
			// server list means nothing is attempted and false is returned.
			ConfigExternal config = ((AppConfig.External != null) ? AppConfig.External : AppConstant.Email.ConfigExternalDefault);
			if (config.EmailOrderFromList == null || config.EmailOrderFromList.Count == 0)
				return false;

			int timeout = 0;
			bool res = false;
			emailSender = new EmailSender();
			foreach (SmtpSettings item in config.EmailOrderFromList)
			{
				if (emailSender == null)
					return false;

				res = await emailSender.DoSendAsync(to, subject, body, item, cc, bcc);
				if (res)
					break;

				// Each failed attempt adds one per-attempt timeout to the budget, so if
				// RequestTimeoutFull were three times RequestTimeout at most three servers would
				// be tried, however many are listed.
				timeout += AppConstant.Email.RequestTimeout;
				if (timeout >= AppConstant.Email.RequestTimeoutFull)
					break;
			}
			emailSender = null;

			return res;
		}

		public static void Send(string to, string subject, string body, string cc = null, string bcc = null)
		{
			// The returned task is not awaited, so the caller continues at once and never sees the
			// result or any exception.
			SendA(to, subject, body, cc, bcc);
		}

		#endregion

		#region static

		private static async Task SendA(string to, string subject, string body, string cc = null, string bcc = null)
		{
			ApiEmailWorker worker = new ApiEmailWorker();
			await worker.SendAsync(to, subject, body, cc, bcc);
		}

		#endregion

		#region EmailSender

		private class EmailSender
		{
			private bool isSended = false;
			private MailMessage mailMsg = null;
			private SmtpClient smtp = null;
			private CancellationTokenSource timerEmailSend = null;

			public async Task<bool> DoSendAsync(string to, string subject, string body, SmtpSettings smtpSettings, string cc, string bcc)
			{
				// Each attempt disposes the previous client and message before building new ones
				// for the current server settings.
				if (smtp != null)
					smtp.Dispose();
				smtp = null;
				smtp = new SmtpClient
				{
					Host = smtpSettings.Host,
					Port = smtpSettings.Port,
					UseDefaultCredentials = false,
					DeliveryMethod = SmtpDeliveryMethod.Network,
					Credentials = new System.Net.NetworkCredential(smtpSettings.User, smtpSettings.Pass),
					EnableSsl = smtpSettings.Ssl
				};

				if (mailMsg != null)
					mailMsg.Dispose();
				mailMsg = null;
				mailMsg = new MailMessage();
				mailMsg.Subject = subject;
				mailMsg.IsBodyHtml = true;
				mailMsg.Body = body;
				mailMsg.To.Add(new MailAddress(to, "Delivery Mobile"));
				if (!string.IsNullOrEmpty(cc))
					mailMsg.CC.Add(cc);
				if (!string.IsNullOrEmpty(bcc))
					mailMsg.Bcc.Add(bcc);
				mailMsg.From = new MailAddress(smtpSettings.Email, "Delivery Mobile");

				// Removing before adding keeps exactly one handler attached to the client.
				smtp.SendCompleted -= SendOrderToEmailCompleate;
				smtp.SendCompleted += SendOrderToEmailCompleate;
				try
				{
					// This call only starts the send; a synchronous exception counts as an
					// immediate failure, while network errors arrive later through SendCompleted.
					smtp.SendAsync(mailMsg, "from DeliveryMobile");
				}
				catch
				{
					return false;
				}

				// The result is set by the completion handler, which stores isSended and cancels
				// the delay that RunTimerEmail awaits.
				return await RunTimerEmail();
			}

			#region send email, fiscal data

			private void SendOrderToEmailCompleate(object sender, AsyncCompletedEventArgs e)
			{
				// Events from a client that has already been replaced or cleared are ignored.
				if (smtp == null || mailMsg == null || !ReferenceEquals(sender, smtp))
					return;

				if (e.Error == null && !e.Cancelled)
				{
					isSended = true;
					CancelTimerEmail();
				}
				else
				{
					string body = string.Empty;
					if (e != null && e.Error != null)
						body += "err: " + e.Error.ToString() + "<br>";
					if (smtp != null)
						body += "smtp: " + smtp.Host + "<br>";
					if (mailMsg != null)
						body += "to: " + mailMsg.To.ToString() + "<br>from: " + mailMsg.From.Address;

					ApiDeliveryWorker.SendErrorNoThrowEmail("Не удалось отправить email", new string[] { "error: ", body });

					isSended = false;
					CancelTimerEmail();
				}
			}

			private async Task<bool> RunTimerEmail()
			{
				if (timerEmailSend == null)
					timerEmailSend = new CancellationTokenSource();

				try
				{
					await Task.Delay(AppConstant.Email.RequestTimeout, timerEmailSend.Token);
				}
				catch
				{
					// Cancellation means the completion handler has run, so the outcome it
					// recorded is returned.
					return isSended;
				}

				// Reached only when the delay ran out before any completion, which is reported as
				// a timeout.
				string body = string.Empty;
				if (smtp != null)
					body += "smtp: " + smtp.Host + "<br>";
				if (mailMsg != null)
					body += "to: " + mailMsg.To.ToString() + "<br>from: " + mailMsg.From.Address;

				ApiDeliveryWorker.SendErrorNoThrowEmail("Не удалось отправить email (таймаут)", new string[] { body });

				CancelTimerEmail();

				return isSended;
			}

			/// <summary>
			/// Shared cleanup for success, failure and timeout; afterwards the handler's null
			/// checks make it ignore further events.
			/// </summary>
			private void CancelTimerEmail()
			{
				if (timerEmailSend != null)
					timerEmailSend.Cancel();
				if (timerEmailSend != null)
					timerEmailSend.Dispose();
				timerEmailSend = null;

				if (smtp != null)
					smtp.Dispose();
				smtp = null;
				if (mailMsg != null)
					mailMsg.Dispose();
				mailMsg = null;
			}

			#endregion
		}

		#endregion
	}
}
