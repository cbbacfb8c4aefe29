// Stand-in for MailBee.NET's MailMessage (MailBee.Mime): an EML file loaded with MimeKit, for Imap.UploadMessage.
using System;
using MimeKit;

namespace MailBee.Mime
{
    public class MailMessage
    {
        internal MimeMessage Mime { get; private set; }

        // The Date header in local time; DateTime.MinValue when there is none.
        public DateTime Date =>
            Mime == null || Mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : Mime.Date.LocalDateTime;

        // False when the file cannot be read as a message.
        public bool LoadMessage(string filename)
        {
            try
            {
                Mime = MimeMessage.Load(filename);
                return true;
            }
            catch (Exception error) when (error is System.IO.IOException || error is UnauthorizedAccessException || error is FormatException)
            {
                return false;
            }
        }
    }
}
