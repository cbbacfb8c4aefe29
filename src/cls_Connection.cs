namespace PSTConverterWizard
{
    /// <summary>
    /// Texts of the IMAP connection boxes.
    /// </summary>
    public static class cls_Connection
    {
        public static string strMessage_RetryAbort = "The message could not be uploaded to the IMAP server.\r\nAbort stops the migration, Retry connects again and tries once more, Ignore skips this message.";
    }
}
