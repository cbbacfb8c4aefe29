// Stand-in for Lotus Notes/Domino's COM classes NotesSession, NotesDatabase and NotesStream, and
// the EMBED_TYPE and MIME_ENCODING enums. Notes is a host program that can't be had here, so a
// database is a local folder and each saved document is a folder of plain files in it:
//   <database>/<Notes folder>/<document id>/items.txt       one "name=value" line per item, with the
//                                                          MIME headers (Subject, SendTo, From ...),
//                                                          "<item>.Content-Type=..." per MIME item and
//                                                          "<item>=<file names>" per rich text item;
//                                                          "\", CR and LF in values written \\, \r, \n
//   <database>/<Notes folder>/<document id>/body.html      a MIME item's content (named after the item)
//   <database>/<Notes folder>/<document id>/<item>/<file>  the files embedded in a rich text item
// A document saved before PutInFolder sits in "($Unfiled)"; PutInFolder moves it to the folder
// named ("\" in the name makes subfolders, as in Notes), so a document is in one folder at a time.
namespace Domino
{
    using System;
    using System.IO;

    public enum EMBED_TYPE
    {
        EMBED_ATTACHMENT
    }

    public enum MIME_ENCODING
    {
        // The content is kept as the bytes given.
        ENC_NONE = 0
    }

    public class NotesSession
    {
        private bool initialized;

        // Whether Notes turns MIME items into rich text; kept as set (the files stay MIME).
        public bool ConvertMime { get; set; } = true;

        // There is no Notes ID file to unlock: the session only notes that it was started.
        public void Initialize(string password)
        {
            initialized = true;
        }

        // Opens the database in the local folder databaseFile (server must be empty: local only).
        public NotesDatabase GetDatabase(string server, string databaseFile, bool createOnFail)
        {
            if (!initialized)
            {
                throw new InvalidOperationException("Notes error: the session has not been initialized.");
            }

            if (!string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("Notes error: server " + server + " is not responding (this stand-in opens local databases only).");
            }

            string path = Path.GetFullPath(databaseFile);
            if (!Directory.Exists(path))
            {
                if (!createOnFail)
                {
                    throw new DirectoryNotFoundException("Notes error: database " + databaseFile + " does not exist.");
                }

                Directory.CreateDirectory(path);
            }

            return new NotesDatabase(path);
        }

        public NotesStream CreateStream()
        {
            return new NotesStream();
        }
    }

    public class NotesDatabase
    {
        internal NotesDatabase(string path)
        {
            FilePath = path;
        }

        // The folder that holds the database.
        internal string FilePath { get; }

        public NotesDocument CreateDocument()
        {
            return new NotesDocument(this);
        }
    }

    public class NotesStream
    {
        private FileStream file;

        // Opens the file at path (made when missing) as the stream's content; the charset is not
        // needed, since the content is handed on as bytes.
        public bool Open(string path, string charset)
        {
            if (file != null)
            {
                return false;
            }

            file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return true;
        }

        public void Close()
        {
            file?.Dispose();
            file = null;
        }

        internal byte[] ReadAll()
        {
            if (file == null)
            {
                throw new InvalidOperationException("Notes error: the stream is not open.");
            }

            using (MemoryStream content = new MemoryStream())
            {
                file.Position = 0;
                file.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
