// Stand-in for Lotus Notes/Domino's NotesDocument and its parts: NotesItem, NotesMIMEEntity,
// NotesMIMEHeader, NotesRichTextItem and NotesEmbeddedObject. A document is kept in memory until
// Save writes it as files under its database folder (the layout is in NotesSession.cs).
namespace Domino
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class NotesDocument
    {
        private const string UnfiledFolder = "($Unfiled)";

        private readonly NotesDatabase database;
        private readonly List<NotesItem> items = new List<NotesItem>();
        private readonly List<NotesMIMEEntity> mimeEntities = new List<NotesMIMEEntity>();
        private readonly List<NotesRichTextItem> richTextItems = new List<NotesRichTextItem>();
        private string folderName = UnfiledFolder;
        private bool saved;

        internal NotesDocument(NotesDatabase database)
        {
            this.database = database;
            UniversalID = Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal string UniversalID { get; }

        public NotesItem ReplaceItemValue(string name, object value)
        {
            items.RemoveAll(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            // The value is stored only as text. Domino's item keeps the value's own type, such as
            // number, date or text.
            NotesItem newItem = new NotesItem(name, FormatValue(value));
            items.Add(newItem);
            return newItem;
        }

        public NotesMIMEEntity CreateMIMEEntity(string itemName)
        {
            NotesMIMEEntity entity = new NotesMIMEEntity(itemName);
            mimeEntities.Add(entity);
            return entity;
        }

        public NotesRichTextItem CreateRichTextItem(string name)
        {
            NotesRichTextItem item = new NotesRichTextItem(name);
            richTextItems.Add(item);
            return item;
        }

        // Writes the document's files (again) into its folder.
        public bool Save(bool force, bool makeResponse, bool markRead)
        {
            string directory = DocumentDirectory(folderName);
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }

            Directory.CreateDirectory(directory);
            StringBuilder lines = new StringBuilder();
            foreach (NotesItem item in items)
            {
                AppendLine(lines, item.Name, item.Text);
            }

            foreach (NotesMIMEEntity entity in mimeEntities)
            {
                foreach (NotesMIMEHeader header in entity.Headers)
                {
                    AppendLine(lines, header.HeaderName, header.Value);
                }

                AppendLine(lines, entity.ItemName + ".Content-Type", entity.ContentType);
                File.WriteAllBytes(Path.Combine(directory, entity.FileName), entity.Content ?? new byte[0]);
            }

            foreach (NotesRichTextItem item in richTextItems)
            {
                AppendLine(lines, item.Name, string.Join("; ", item.Files.Select(file => file.Key)));
                if (item.Files.Count > 0)
                {
                    string itemDirectory = Path.Combine(directory, item.Name);
                    Directory.CreateDirectory(itemDirectory);
                    foreach (KeyValuePair<string, byte[]> file in item.Files)
                    {
                        File.WriteAllBytes(Path.Combine(itemDirectory, file.Key), file.Value);
                    }
                }
            }

            File.WriteAllText(Path.Combine(directory, "items.txt"), lines.ToString(), new UTF8Encoding(false));
            saved = true;
            // The stub ignores force, makeResponse and markRead and always returns true. Domino's
            // Save can return false, for instance when force is false and another user changed the
            // document in the meantime.
            return true;
        }

        // Moves the document into the Notes folder named (made when missing if createOnFail).
        public void PutInFolder(string folderName, bool createOnFail)
        {
            string target = FolderDirectory(folderName);
            if (!Directory.Exists(target))
            {
                if (!createOnFail)
                {
                    throw new DirectoryNotFoundException("Notes error: folder " + folderName + " does not exist.");
                }

                Directory.CreateDirectory(target);
            }

            string oldDirectory = DocumentDirectory(this.folderName);
            // Here the document leaves its old folder. Domino's PutInFolder adds the document to
            // the folder, and the document stays in any folders it was in already.
            this.folderName = folderName;
            string newDirectory = DocumentDirectory(folderName);
            if (saved && oldDirectory != newDirectory)
            {
                if (Directory.Exists(newDirectory))
                {
                    Directory.Delete(newDirectory, true);
                }

                Directory.Move(oldDirectory, newDirectory);
                string unfiled = Path.Combine(database.FilePath, UnfiledFolder);
                if (Directory.Exists(unfiled) && !Directory.EnumerateFileSystemEntries(unfiled).Any())
                {
                    Directory.Delete(unfiled);
                }
            }
        }

        // A Notes folder's directory: "\\" in its name separates the levels of the hierarchy.
        private string FolderDirectory(string folder)
        {
            return Path.GetFullPath(Path.Combine(database.FilePath, folder.Replace('\\', Path.DirectorySeparatorChar)));
        }

        private string DocumentDirectory(string folder)
        {
            return Path.Combine(FolderDirectory(folder), UniversalID);
        }

        private static string FormatValue(object value)
        {
            if (value is DateTime date)
            {
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }

            if (value is IFormattable formattable)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }

            return value?.ToString() ?? string.Empty;
        }

        private static void AppendLine(StringBuilder lines, string name, string value)
        {
            string escaped = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
            lines.Append(name).Append('=').Append(escaped).Append('\n');
        }
    }

    public class NotesItem
    {
        internal NotesItem(string name, string text)
        {
            Name = name;
            Text = text;
        }

        internal string Name { get; }

        internal string Text { get; }
    }

    public class NotesMIMEEntity
    {
        internal NotesMIMEEntity(string itemName)
        {
            ItemName = itemName;
        }

        internal string ItemName { get; }

        internal List<NotesMIMEHeader> Headers { get; } = new List<NotesMIMEHeader>();

        internal string ContentType { get; private set; } = string.Empty;

        internal byte[] Content { get; private set; }

        // The content's file name: the item name in lower case with an extension for its type.
        internal string FileName
        {
            get
            {
                string type = ContentType.ToLowerInvariant();
                string extension = type.StartsWith("text/html") ? ".html" : type.StartsWith("text/") ? ".txt" : ".bin";
                return ItemName.ToLowerInvariant() + extension;
            }
        }

        public NotesMIMEHeader CreateHeader(string name)
        {
            NotesMIMEHeader header = new NotesMIMEHeader(name);
            Headers.Add(header);
            return header;
        }

        // Takes the stream's whole content, as it is now, as this entity's content.
        public void SetContentFromBytes(NotesStream stream, string contentType, MIME_ENCODING encoding)
        {
            // The encoding argument is ignored here. Domino uses it to tell how the stream's bytes
            // are encoded.
            Content = stream.ReadAll();
            ContentType = contentType ?? string.Empty;
        }
    }

    public class NotesMIMEHeader
    {
        internal NotesMIMEHeader(string name)
        {
            HeaderName = name;
        }

        internal string HeaderName { get; }

        internal string Value { get; private set; } = string.Empty;

        public bool SetHeaderVal(string headerValue)
        {
            Value = headerValue ?? string.Empty;
            return true;
        }
    }

    public class NotesRichTextItem
    {
        internal NotesRichTextItem(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        // The embedded files by name, in the order they came; names are made unique.
        internal List<KeyValuePair<string, byte[]>> Files { get; } = new List<KeyValuePair<string, byte[]>>();

        // Copies the file at source in at once (the caller may delete it right after).
        public NotesEmbeddedObject EmbedObject(EMBED_TYPE type, string className, string source, string name)
        {
            byte[] content = File.ReadAllBytes(source);
            // The source's last path segment, with "\\" counted as a separator too.
            string fileName = source.Substring(source.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            string stem = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            for (int counter = 2; Files.Any(file => string.Equals(file.Key, fileName, StringComparison.OrdinalIgnoreCase)); counter++)
            {
                fileName = stem + "_" + counter.ToString(CultureInfo.InvariantCulture) + extension;
            }

            Files.Add(new KeyValuePair<string, byte[]>(fileName, content));
            // The stub's object has no members. Domino's NotesEmbeddedObject gives the attached
            // file's name, size and source.
            return new NotesEmbeddedObject();
        }
    }

    // What EmbedObject hands back; the file itself is kept in its NotesRichTextItem.
    public class NotesEmbeddedObject
    {
        internal NotesEmbeddedObject()
        {
        }
    }
}
