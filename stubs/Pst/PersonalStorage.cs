// Stand-in for Aspose.Email's PersonalStorage (a PST file). No served package writes PST, so the
// "PST" here is a plain text file of its own format, an mboxrd-style file that grows with each add:
//
//   From PersonalStorage <UTC time, asctime form>    one record per line of this form, then:
//   X-PST-Entry: storage | folder | message           what the record is
//   X-PST-Format: Unicode                             (storage record only: the first record)
//   X-PST-Folder: /Inbox/Sub%2FFolder                 (folder and message records) the folder's path:
//                                                     each name escaped as a URI data string, root "/"
//   X-PST-Id: 00000000000001A4                        (message records) the id AddMessage returned:
//                                                     the record's byte offset in the file, in hex
//   <the message as MIME, written by MimeKit>         (message records only)
//   <one empty line>                                  ends the record
//
// Inside a record, every line that starts with "From " after any number of '>' gets one more '>'
// (mboxrd quoting), so the only lines starting with "From " are the record lines; the reader
// takes one '>' away again. A folder is recorded when AddSubFolder makes it, so it exists before
// its first message. Folder names are matched without regard to case, as in Outlook.
namespace Aspose.Email.Storage.Pst
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        private const string RecordMarker = "From PersonalStorage ";

        private readonly string path;
        private bool disposed;

        private PersonalStorage(string path)
        {
            this.path = Path.GetFullPath(path);
            RootFolder = new FolderInfo(this, null, string.Empty);
        }

        public FolderInfo RootFolder { get; }

        // Starts a new, empty PST file at path (an existing file there is replaced).
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            PersonalStorage storage = new PersonalStorage(path);
            File.WriteAllBytes(storage.path, new byte[0]);
            storage.AppendRecord("storage", null, null, new[] { "X-PST-Format: " + version });
            return storage;
        }

        // Opens a PST file written by Create and rebuilds its folder tree.
        public static PersonalStorage FromFile(string path)
        {
            PersonalStorage storage = new PersonalStorage(path);
            bool seenStorage = false;
            foreach (MimeKit.MimeMessage record in storage.ReadRecords())
            {
                string entry = record.Headers["X-PST-Entry"];
                if (entry == "storage")
                {
                    seenStorage = true;
                }
                else if (entry == "folder")
                {
                    storage.FindFolder(record.Headers["X-PST-Folder"]);
                }
            }

            if (!seenStorage)
            {
                throw new InvalidDataException("Not a PST file of this stand-in: " + path);
            }

            return storage;
        }

        public void Dispose()
        {
            disposed = true;
        }

        // Appends one record and returns its id (its byte offset in the file, in hex).
        internal string AppendRecord(string entry, FolderInfo folder, MimeKit.MimeMessage message, string[] extraHeaders = null)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PersonalStorage), "The PST file has been closed: " + path);
            }

            using (FileStream stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                string id = stream.Position.ToString("X16", CultureInfo.InvariantCulture);
                StringBuilder header = new StringBuilder();
                header.Append(RecordMarker).Append(DateTime.UtcNow.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture)).Append('\n');
                header.Append("X-PST-Entry: ").Append(entry).Append('\n');
                if (folder != null)
                {
                    header.Append("X-PST-Folder: ").Append(folder.Path).Append('\n');
                }

                if (message != null)
                {
                    header.Append("X-PST-Id: ").Append(id).Append('\n');
                }

                foreach (string line in extraHeaders ?? new string[0])
                {
                    header.Append(line).Append('\n');
                }

                byte[] headerBytes = Encoding.UTF8.GetBytes(header.ToString());
                stream.Write(headerBytes, 0, headerBytes.Length);
                if (message != null)
                {
                    using (MemoryStream mime = new MemoryStream())
                    {
                        MimeKit.FormatOptions options = MimeKit.FormatOptions.Default.Clone();
                        options.NewLineFormat = MimeKit.NewLineFormat.Unix;
                        message.WriteTo(options, mime);
                        byte[] quoted = Quote(mime.ToArray());
                        stream.Write(quoted, 0, quoted.Length);
                        if (quoted.Length > 0 && quoted[quoted.Length - 1] != (byte)'\n')
                        {
                            stream.WriteByte((byte)'\n');
                        }
                    }
                }
                else
                {
                    // A record without a message still ends its header block.
                    stream.WriteByte((byte)'\n');
                }

                stream.WriteByte((byte)'\n');
                return id;
            }
        }

        // The messages recorded for the folder with this path, in the order they were added.
        internal List<MimeKit.MimeMessage> ReadMessages(string folderPath)
        {
            List<MimeKit.MimeMessage> messages = new List<MimeKit.MimeMessage>();
            foreach (MimeKit.MimeMessage message in ReadRecords())
            {
                if (message.Headers["X-PST-Entry"] == "message" && string.Equals(message.Headers["X-PST-Folder"], folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    message.Headers.RemoveAll("X-PST-Entry");
                    message.Headers.RemoveAll("X-PST-Folder");
                    message.Headers.RemoveAll("X-PST-Id");
                    messages.Add(message);
                }
            }

            return messages;
        }

        // Finds the folder with this path below the root, making the missing ones in memory.
        private FolderInfo FindFolder(string folderPath)
        {
            FolderInfo folder = RootFolder;
            foreach (string part in (folderPath ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string name = Uri.UnescapeDataString(part);
                FolderInfo next = folder.FindSubFolder(name);
                if (next == null)
                {
                    next = new FolderInfo(this, folder, name);
                    folder.SubFolders.Add(next);
                }

                folder = next;
            }

            return folder;
        }

        // Splits the file into records at the record lines, undoes the quoting and parses each one.
        // Each record is read as one MIME entity whose headers start with the X-PST-* lines.
        private IEnumerable<MimeKit.MimeMessage> ReadRecords()
        {
            byte[] data = File.ReadAllBytes(path);
            byte[] marker = Encoding.ASCII.GetBytes(RecordMarker);
            int start = -1;
            int position = 0;
            while (position < data.Length)
            {
                int lineEnd = Array.IndexOf(data, (byte)'\n', position);
                int next = lineEnd < 0 ? data.Length : lineEnd + 1;
                if (StartsWith(data, position, marker))
                {
                    if (start >= 0)
                    {
                        yield return ParseRecord(data, start, position);
                    }

                    start = next;
                }

                position = next;
            }

            if (start >= 0)
            {
                yield return ParseRecord(data, start, data.Length);
            }
        }

        private static MimeKit.MimeMessage ParseRecord(byte[] data, int start, int end)
        {
            // The record's closing empty line is not part of the message.
            if (end > start && data[end - 1] == (byte)'\n')
            {
                end--;
            }

            byte[] body = Unquote(data, start, end - start);
            return MimeKit.MimeMessage.Load(new MemoryStream(body));
        }

        // mboxrd quoting: ">" in front of every line that matches ^>*From .
        private static byte[] Quote(byte[] data)
        {
            using (MemoryStream output = new MemoryStream(data.Length + 64))
            {
                int lineStart = 0;
                while (lineStart < data.Length)
                {
                    int lineEnd = Array.IndexOf(data, (byte)'\n', lineStart);
                    int next = lineEnd < 0 ? data.Length : lineEnd + 1;
                    if (IsFromLine(data, lineStart))
                    {
                        output.WriteByte((byte)'>');
                    }

                    output.Write(data, lineStart, next - lineStart);
                    lineStart = next;
                }

                return output.ToArray();
            }
        }

        private static byte[] Unquote(byte[] data, int start, int count)
        {
            using (MemoryStream output = new MemoryStream(count))
            {
                int lineStart = start;
                int end = start + count;
                while (lineStart < end)
                {
                    int lineEnd = Array.IndexOf(data, (byte)'\n', lineStart, end - lineStart);
                    int next = lineEnd < 0 ? end : lineEnd + 1;
                    int from = lineStart;
                    if (data[lineStart] == (byte)'>' && IsFromLine(data, lineStart))
                    {
                        from++;
                    }

                    output.Write(data, from, next - from);
                    lineStart = next;
                }

                return output.ToArray();
            }
        }

        private static bool IsFromLine(byte[] data, int lineStart)
        {
            int i = lineStart;
            while (i < data.Length && data[i] == (byte)'>')
            {
                i++;
            }

            return StartsWith(data, i, new[] { (byte)'F', (byte)'r', (byte)'o', (byte)'m', (byte)' ' });
        }

        private static bool StartsWith(byte[] data, int offset, byte[] prefix)
        {
            if (offset + prefix.Length > data.Length)
            {
                return false;
            }

            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[offset + i] != prefix[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
