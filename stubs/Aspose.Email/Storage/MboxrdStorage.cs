// Stand-in for Aspose.Email's MboxrdStorageReader and MboxrdStorageWriter: mboxrd files (messages
// after "From " separator lines, body lines matching ">*From " escaped with one more ">"); each
// message's MIME text is parsed and written by MimeKit.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageReader : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leaveOpen;
        private readonly long start;
        private long next;   // offset of the next message's separator line, -1 after the last message

        /// <summary>Reads the mbox text that starts at the stream's current position.</summary>
        public MboxrdStorageReader(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
            start = stream.Position;
            next = start;
        }

        /// <summary>The number of messages in the mbox; the reading position does not move.</summary>
        public int GetTotalItemsCount()
        {
            long position = stream.Position;
            try
            {
                var lines = new MboxLineReader(stream, start);
                if (!StartsWithSeparator(lines))
                    return 0;
                int count = 1;
                byte[] line;
                while ((line = lines.ReadLine()) != null)
                {
                    if (IsSeparator(line))
                        count++;
                }
                return count;
            }
            finally
            {
                stream.Position = position;
            }
        }

        /// <summary>The next message, null after the last one (or when the text is not an mbox).</summary>
        public MailMessage ReadNextMessage()
        {
            if (next < 0)
                return null;

            var lines = new MboxLineReader(stream, next);
            if (!StartsWithSeparator(lines))
            {
                next = -1;
                return null;
            }

            var content = new MemoryStream();
            while (true)
            {
                long offset = lines.Offset;
                byte[] line = lines.ReadLine();
                if (line == null)
                {
                    next = -1;
                    break;
                }
                if (IsSeparator(line))
                {
                    next = offset;
                    break;
                }
                int skip = IsEscapedSeparator(line) ? 1 : 0;
                content.Write(line, skip, line.Length - skip);
            }

            // The blank line a writer puts between messages is not part of the message.
            int length = (int)content.Length;
            byte[] data = content.GetBuffer();
            if (EndsWith(data, length, "\r\n\r\n"))
                length -= 2;
            else if (EndsWith(data, length, "\n\n"))
                length -= 1;

            return MailMessage.FromMimeMessage(MimeMessage.Load(new MemoryStream(data, 0, length)));
        }

        public void Dispose()
        {
            if (!leaveOpen)
                stream.Dispose();
        }

        /// <summary>Skips blank lines and tells whether the next line is a separator (then read too).
        /// Only the start of that line is looked at, so a long binary file is not read whole.</summary>
        private static bool StartsWithSeparator(MboxLineReader lines)
        {
            int column = 0;
            int b;
            while ((b = lines.ReadByte()) >= 0)
            {
                if (b == '\n')
                {
                    column = 0;
                }
                else if (b == '\r' || b == ' ' || b == '\t')
                {
                    column++;
                }
                else
                {
                    if (column > 0 || b != 'F')
                        return false;
                    foreach (char c in "rom ")
                    {
                        if (lines.ReadByte() != c)
                            return false;
                    }
                    lines.ReadLine();
                    return true;
                }
            }
            return false;
        }

        internal static bool IsSeparator(byte[] line)
        {
            return StartsWith(line, 0, "From ");
        }

        /// <summary>A line of the form ">From ", ">>From ", ...</summary>
        internal static bool IsEscapedSeparator(byte[] line)
        {
            int i = 0;
            while (i < line.Length && line[i] == '>')
                i++;
            return i > 0 && StartsWith(line, i, "From ");
        }

        private static bool StartsWith(byte[] data, int index, string text)
        {
            if (data.Length - index < text.Length)
                return false;
            for (int i = 0; i < text.Length; i++)
            {
                if (data[index + i] != text[i])
                    return false;
            }
            return true;
        }

        private static bool EndsWith(byte[] data, int length, string text)
        {
            return length >= text.Length && StartsWith(data, length - text.Length, text);
        }
    }

    public class MboxrdStorageWriter : IDisposable
    {
        private readonly FileStream file;

        /// <summary>Creates (or empties) the mbox file at path. The writer owns the file it opens, so
        /// Dispose always closes it.</summary>
        public MboxrdStorageWriter(string path, bool leaveOpen)
        {
            file = new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>Appends the message after a "From sender date" line, with LF line ends, its
        /// ">*From " lines escaped, and a blank line after it.</summary>
        public void WriteMessage(MailMessage message)
        {
            MimeMessage mime = message.ToMimeMessage();
            FormatOptions format = FormatOptions.Default.Clone();
            format.NewLineFormat = NewLineFormat.Unix;
            var content = new MemoryStream();
            mime.WriteTo(format, content);

            string sender = message.From.ToString();
            DateTime date = (mime.Headers.Contains(HeaderId.Date) ? mime.Date : DateTimeOffset.Now).UtcDateTime;
            string separator = string.Format(CultureInfo.InvariantCulture, "From {0} {1:ddd MMM} {2,2} {1:HH:mm:ss yyyy}\n",
                sender.Length > 0 && sender.IndexOf(' ') < 0 ? sender : "MAILER-DAEMON", date, date.Day);
            Write(Encoding.ASCII.GetBytes(separator));

            var lines = new MboxLineReader(content, 0);
            byte[] line;
            while ((line = lines.ReadLine()) != null)
            {
                if (MboxrdStorageReader.IsSeparator(line) || MboxrdStorageReader.IsEscapedSeparator(line))
                    file.WriteByte((byte)'>');
                Write(line);
            }
            if (content.Length > 0 && content.GetBuffer()[content.Length - 1] != '\n')
                file.WriteByte((byte)'\n');
            file.WriteByte((byte)'\n');
        }

        public void Dispose()
        {
            file.Dispose();
        }

        private void Write(byte[] data)
        {
            file.Write(data, 0, data.Length);
        }
    }

    /// <summary>Reads the lines of a stream as bytes (line end included) from a given offset.</summary>
    internal sealed class MboxLineReader
    {
        private readonly Stream stream;
        private readonly byte[] buffer = new byte[65536];
        private long bufferOffset;
        private int length;
        private int index;

        public MboxLineReader(Stream stream, long offset)
        {
            this.stream = stream;
            stream.Position = offset;
            bufferOffset = offset;
        }

        /// <summary>The offset of the next unread byte.</summary>
        public long Offset => bufferOffset + index;

        public int ReadByte()
        {
            if (index == length && !Fill())
                return -1;
            return buffer[index++];
        }

        /// <summary>The next line with its line end, null at the end of the stream.</summary>
        public byte[] ReadLine()
        {
            var line = new MemoryStream();
            while (index < length || Fill())
            {
                int end = Array.IndexOf(buffer, (byte)'\n', index, length - index);
                int stop = end < 0 ? length : end + 1;
                line.Write(buffer, index, stop - index);
                index = stop;
                if (end >= 0)
                    return line.ToArray();
            }
            return line.Length > 0 ? line.ToArray() : null;
        }

        private bool Fill()
        {
            bufferOffset += length;
            index = 0;
            length = stream.Read(buffer, 0, buffer.Length);
            return length > 0;
        }
    }
}
