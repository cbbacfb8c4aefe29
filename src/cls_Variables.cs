namespace PSTConverterWizard
{
    /// <summary>
    /// Fixed names and texts shared by the conversions.
    /// </summary>
    public static class cls_Variables
    {
        // Extra extension after ".eml" for files meant for a SIEVE mail store.
        public static string strExtention_SIEVE = ".sieve";
        // Invitation method line removed from each event before it joins the combined calendar.
        public static string strVCS_Garbage = "METHOD:REQUEST\r\n";
        // The message index (output 19): file name and header line, one column per funMessageRecord field.
        public static string strFileMessagesInfo_Name = "MessagesInfo";
        public static string strFileMessagesInfo_Header = "Date\tFrom\tTo\tCC\tSubject\tAttachments\tFolder";
    }
}
