using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Web.Script.Serialization;
using System.Web;
using System.Xml.XPath;

namespace RenneNia
{
    /// <summary>
    /// Holds one mail message and SMTP client, reused for both the error and the success notice;
    /// each send overwrites recipients, subject and body.
    /// </summary>
    public class EmailInfo
    {
        private MailMessage mailMessage = null;

        private MailAddress mailAddress = null;
        private SmtpClient smtpClient = null;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public EmailInfo()
        {
            mailMessage = new MailMessage();
            smtpClient = new SmtpClient();

            NotifyOnFailure = false;
            NotifyOnSuccess = false;
        }



        /// <summary>
        /// Off by default; SendErrorEmail does nothing unless this is true and ErrorRecipients is
        /// non-empty.
        /// </summary>
        public Boolean NotifyOnFailure { get; set; }

        /// <summary>
        /// Email Error Subject
        /// </summary>
        public string ErrorSubject { get; set; }

        /// <summary>
        /// Email Error Body
        /// </summary>
        public string ErrorBody { get; set; }

        /// <summary>
        /// Error Recipients
        /// </summary>
        public string ErrorRecipients { get; set; }

        /// <summary>
        /// Off by default; SendSuccessEmail does nothing unless this is true and SuccessRecipients
        /// is non-empty.
        /// </summary>
        public Boolean NotifyOnSuccess { get; set; }


        /// <summary>
        /// Email Success Subject
        /// </summary>
        public string SuccessSubject { get; set; }

        /// <summary>
        /// Email Success Body
        /// </summary>
        public string SuccessBody { get; set; }

        /// <summary>
        /// Success Email Recipients
        /// </summary>
        public string SuccessRecipients { get; set; }

        /// <summary>
        /// Email From
        /// </summary>
        public string From { set { if (!string.IsNullOrEmpty(value)) { mailAddress = new MailAddress(value); mailMessage.From = mailAddress; } } }

        /// <summary>
        /// SMTP Host
        /// </summary>
        public string SMTPHost { get { return smtpClient.Host; } set { if (!string.IsNullOrEmpty(value)) smtpClient.Host = value; } }

        /// <summary>
        /// SMTP Port valid values 0-65535
        /// </summary>
        public int SMTPPort { get { return smtpClient.Port; } set { if (value > 0) smtpClient.Port = value; } }

        /// <summary>
        /// Set this before NetworkCredential, because turning default credentials on in SmtpClient
        /// replaces any credentials already assigned.
        /// </summary>
        public bool UseDefaultCredentials { set { smtpClient.UseDefaultCredentials = value; } }

        public NetworkCredential NetworkCredential { set { smtpClient.Credentials = value; } }

        /// <summary>
        /// Execute Error Email
        /// </summary>
        public void SendErrorEmail()
        {
            if (string.IsNullOrEmpty(ErrorRecipients) || !NotifyOnFailure) return;

            // Clears recipients from an earlier send so that error and success lists never mix.
            mailMessage.To.Clear();
            mailMessage.Subject = ErrorSubject;
            mailMessage.Body = ErrorBody;

            // Recipients are separated by semicolons; empty entries, as from a trailing ';', are
            // skipped, since MailAddressCollection.Add throws on them.
            foreach (string recipient in ErrorRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) mailMessage.To.Add(recipient);

            smtpClient.Send(mailMessage);

        }

      

        public void SendSuccessEmail()
        {
            if (string.IsNullOrEmpty(SuccessRecipients) || !NotifyOnSuccess) return;

            mailMessage.To.Clear();
            mailMessage.Subject = SuccessSubject;
            mailMessage.Body = SuccessBody;

            foreach (string recipient in SuccessRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) mailMessage.To.Add(recipient);

            smtpClient.Send(mailMessage);
        }
    }

}
