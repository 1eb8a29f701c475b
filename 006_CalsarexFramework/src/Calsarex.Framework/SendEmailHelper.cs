/*
 * Sends one HTML email through an SMTP server using username and password credentials, and reports
 * only whether it succeeded.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Calsarex.Framework
{
    /// <summary>
    /// 发送邮件（SMTP）
    /// </summary>
    public static class SendEmailHelper
    {
        /// <summary>
        /// 发送 HTML 邮件，成功返回 true
        /// </summary>
        public static bool SendEmail(string subject, string body, string fromAddress, string userName, string password, string toAddress, string smtpHost, int port)
        {
            // Every exception is swallowed and becomes false, including a bad address rejected by
            // the MailMessage constructor and any SMTP failure, so callers never learn the reason.
            try
            {
                // The using blocks dispose the message and the client even when Send throws.
                using (var msg = new MailMessage(fromAddress, toAddress, subject, body))
                using (var client = new SmtpClient(smtpHost, port))
                {
                    msg.IsBodyHtml = true;
                    client.Credentials = new NetworkCredential(userName, password);
                    client.Send(msg);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
