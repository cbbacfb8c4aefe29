// Stand-in for Aspose.Email's MSG support in MailMessage: saving hands the MIME text on to
// MsgKit (EML to MSG), loading reads the Outlook file with MsgReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using OutlookStorage = MsgReader.Outlook.Storage;

namespace Aspose.Email
{
    public partial class MailMessage
    {
        private static readonly byte[] OleSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>Whether the stream starts with the OLE compound file signature; leaves it at 0.</summary>
        private static bool IsOleFile(Stream stream)
        {
            var head = new byte[OleSignature.Length];
            int read = stream.Read(head, 0, head.Length);
            stream.Position = 0;
            return read == head.Length && head.SequenceEqual(OleSignature);
        }

        private void SaveMsg(string path)
        {
            var eml = new MemoryStream();
            BuildMimeMessage(BuildBody(true)).WriteTo(DosFormat, eml);
            eml.Position = 0;
            using (var msg = new FileStream(path, FileMode.Create, FileAccess.Write))
                MsgKit.Converter.ConvertEmlToMsg(eml, msg);
        }

        private static MailMessage LoadMsg(Stream stream, MsgLoadOptions options)
        {
            using (var msg = new OutlookStorage.Message(stream, FileAccess.Read, true))
            {
                MailMessage message = FromMsg(msg);
                // In this stub the preferred encoding only becomes the message's BodyEncoding and
                // SubjectEncoding after MsgReader has already decoded the text. In Aspose.Email,
                // the load option is the encoding used to read the MSG's text.
                if (options.PrefferedTextEncoding != null)
                {
                    message.BodyEncoding = options.PrefferedTextEncoding;
                    message.SubjectEncoding = options.PrefferedTextEncoding;
                }
                return message;
            }
        }

        private static MailMessage FromMsg(OutlookStorage.Message msg)
        {
            var message = new MailMessage
            {
                From = MailAddress.Create(msg.Sender?.DisplayName, msg.Sender?.Email),
                Subject = msg.Subject,
                date = msg.SentOn,
                textBody = string.IsNullOrEmpty(msg.BodyText) ? null : msg.BodyText,
                htmlBody = string.IsNullOrEmpty(msg.BodyHtml) ? null : msg.BodyHtml,
            };
            message.headers.Clear();
            message.headers.AddRange(TransportHeaders(msg.TransportMessageHeaders));

            foreach (OutlookStorage.Recipient recipient in msg.Recipients)
            {
                MailAddressCollection list = recipient.Type == MsgReader.Outlook.RecipientType.Cc ? message.CC
                    : recipient.Type == MsgReader.Outlook.RecipientType.Bcc ? message.Bcc : message.To;
                list.Items.Add(MailAddress.Create(recipient.DisplayName, recipient.Email));
            }

            foreach (object item in msg.Attachments)
            {
                if (item is OutlookStorage.Message embedded)
                {
                    var content = new MemoryStream();
                    FromMsg(embedded).ToMimeMessage().WriteTo(DosFormat, content);
                    message.Attachments.Add(new Attachment(null, new ContentType("message", "rfc822"), content.ToArray(), null));
                    continue;
                }

                var file = (OutlookStorage.Attachment)item;
                string name = string.IsNullOrEmpty(file.FileName) ? null : file.FileName;
                if (!ContentType.TryParse(file.MimeType ?? string.Empty, out ContentType type))
                    type = ContentType.Parse(MimeTypes.GetMimeType(name ?? string.Empty));
                byte[] data = file.Data ?? new byte[0];
                if (file.IsInline && !string.IsNullOrEmpty(file.ContentId))
                    message.LinkedResources.Add(new LinkedResource(name, type, data, file.ContentId));
                else
                    message.Attachments.Add(new Attachment(name, type, data, null));
            }
            return message;
        }

        /// <summary>The headers kept from an MSG's transport headers, except the built ones.</summary>
        private static IEnumerable<Header> TransportHeaders(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Enumerable.Empty<Header>();
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text.TrimEnd() + "\r\n\r\n");
                return HeaderList.Load(new MemoryStream(bytes)).Where(h => !IsBuiltHeader(h.Field)).ToList();
            }
            catch (FormatException)
            {
                return Enumerable.Empty<Header>();
            }
        }
    }
}
