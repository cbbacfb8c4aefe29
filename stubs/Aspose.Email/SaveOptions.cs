// Stand-in for Aspose.Email's save and load options: they pick the format MailMessage.Save writes
// (EML, MSG, HTML, MHTML) and how MailMessage.Load reads an MSG file.
using System.Text;

namespace Aspose.Email
{
    public class SaveOptions
    {
        internal enum SaveFormat { Eml, Msg, Html, Mhtml }

        internal SaveOptions(SaveFormat format)
        {
            Format = format;
        }

        internal SaveFormat Format { get; }

        /// <summary>The message as MIME text.</summary>
        public static SaveOptions DefaultEml { get; } = new SaveOptions(SaveFormat.Eml);

        /// <summary>The message as a Unicode Outlook MSG file.</summary>
        public static SaveOptions DefaultMsgUnicode { get; } = new SaveOptions(SaveFormat.Msg);

        /// <summary>The message body as an HTML page (UTF-8).</summary>
        public static SaveOptions DefaultHtml { get; } = new SaveOptions(SaveFormat.Html);

        /// <summary>The message headers with a multipart/related body: the HTML and its linked resources.</summary>
        public static SaveOptions DefaultMhtml { get; } = new SaveOptions(SaveFormat.Mhtml);
    }

    public enum MailMessageSaveType
    {
        OutlookMessageFormatUnicode,
    }

    public class MsgSaveOptions : SaveOptions
    {
        /// <summary>Options for a Unicode MSG, the one save type there is.</summary>
        public MsgSaveOptions(MailMessageSaveType saveType) : base(SaveFormat.Msg)
        {
        }

        /// <summary>Stored only: the MSG always carries the message's own dates, as MsgKit takes
        /// them from the message.</summary>
        public bool PreserveOriginalDates { get; set; }
    }

    public class MsgLoadOptions
    {
        /// <summary>The encoding the loaded message uses for its body and subject when saved again.</summary>
        public Encoding PrefferedTextEncoding { get; set; }

        /// <summary>Stored only: MsgReader always replaces a TNEF attachment (winmail.dat) by the
        /// files it carries, which is what false asks for.</summary>
        public bool PreserveTnefAttachments { get; set; }
    }
}
