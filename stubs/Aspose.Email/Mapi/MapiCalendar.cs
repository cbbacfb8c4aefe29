// Stand-in for Aspose.Email's MapiCalendar and MapiContact: the calendar event or vCard a message
// carries, saved as the text it came in (an .ics or .vcf file) with CRLF line ends.
using System.IO;
using System.Text;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    public class MapiCalendar : IMapiMessageItem
    {
        private readonly string text;

        internal MapiCalendar(string text)
        {
            this.text = text;
        }

        /// <summary>Writes the VCALENDAR text (UTF-8).</summary>
        public void Save(string path, AppointmentSaveFormat format)
        {
            File.WriteAllText(path, ItemText.WithCrlf(text), new UTF8Encoding(false));
        }
    }

    public enum ContactSaveFormat
    {
        VCard,
    }

    public class MapiContact : IMapiMessageItem
    {
        private readonly string text;

        internal MapiContact(string text)
        {
            this.text = text;
        }

        /// <summary>Writes the vCard text (UTF-8).</summary>
        public void Save(string path, ContactSaveFormat format)
        {
            File.WriteAllText(path, ItemText.WithCrlf(text), new UTF8Encoding(false));
        }
    }

    internal static class ItemText
    {
        /// <summary>The text with every line, the last one too, ended by CRLF.</summary>
        internal static string WithCrlf(string text)
        {
            string lines = text.Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd('\n');
            return lines.Replace("\n", "\r\n") + "\r\n";
        }
    }
}
