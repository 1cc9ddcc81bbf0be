using System;
using System.Net;
using System.Net.Mail;
using System.Threading;

namespace Zalrivex.Skyline.Converter.Common
{
    public class EmailHelper
    {
        /// <summary>
        /// Sends the message on another thread, so the caller goes on at once.
        /// </summary>
        public static void SendMessage(string smtpAddress, string username, string password, string to, string from, string subject, string message)
        {
            new Thread(() => SendMessageNow(smtpAddress, username, password, to, from, subject, message)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sends the message before it returns; a failure is logged to EmailHelper.txt.
        /// </summary>
        public static void SendMessageNow(string smtpAddress, string username, string password, string to, string from, string subject, string message)
        {
            try
            {
                using (var client = new SmtpClient(smtpAddress))
                using (var mail = new MailMessage(from, to, subject, message))
                {
                    if (!string.IsNullOrEmpty(username))
                        client.Credentials = new NetworkCredential(username, password);
                    client.Send(mail);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogMessage("Unable to send email to " + to + ": " + ex.Message, "EmailHelper.txt");
            }
        }
    }
}
