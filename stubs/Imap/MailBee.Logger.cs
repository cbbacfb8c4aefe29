// Stand-in for MailBee.NET's protocol log (Imap.Log): when Enabled, MailKit's ProtocolLogger text is appended
// to Filename, and writing stops once the file would pass MaxSize bytes.
using System;
using System.IO;
using MailKit;

namespace MailBee.ImapMail
{
    public class Logger
    {
        internal Logger()
        {
            Sink = new LogSink(this);
        }

        public bool Enabled { get; set; }

        public string Filename { get; set; }

        // Largest size of the log file in bytes; 0 for no limit.
        public long MaxSize { get; set; }

        internal LogSink Sink { get; }
    }

    // The IProtocolLogger handed to MailKit: formats through ProtocolLogger, then appends to the log file.
    internal sealed class LogSink : IProtocolLogger
    {
        private readonly Logger settings;
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly ProtocolLogger formatter;
        private FileStream file;
        private string fileName;

        internal LogSink(Logger settings)
        {
            this.settings = settings;
            formatter = new ProtocolLogger(buffer, true);
        }

        public IAuthenticationSecretDetector AuthenticationSecretDetector
        {
            get => formatter.AuthenticationSecretDetector;
            set => formatter.AuthenticationSecretDetector = value;
        }

        public void LogConnect(Uri uri) => Write(() => formatter.LogConnect(uri));

        public void LogClient(byte[] buffer, int offset, int count) => Write(() => formatter.LogClient(buffer, offset, count));

        public void LogServer(byte[] buffer, int offset, int count) => Write(() => formatter.LogServer(buffer, offset, count));

        internal void Close()
        {
            file?.Dispose();
            file = null;
        }

        public void Dispose()
        {
            Close();
            formatter.Dispose();
        }

        // A log file that cannot be written to leaves the IMAP session itself undisturbed.
        private void Write(Action log)
        {
            if (!settings.Enabled || string.IsNullOrEmpty(settings.Filename))
                return;

            buffer.SetLength(0);
            log();
            try
            {
                if (file == null || fileName != settings.Filename)
                {
                    Close();
                    fileName = settings.Filename;
                    file = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                }
                if (settings.MaxSize > 0 && file.Length + buffer.Length > settings.MaxSize)
                    return;
                buffer.WriteTo(file);
                file.Flush();
            }
            catch (Exception error) when (error is IOException || error is UnauthorizedAccessException)
            {
                Close();
            }
        }
    }
}
