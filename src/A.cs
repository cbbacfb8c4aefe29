using System.Resources;

namespace PSTConverterWizard
{
    /// <summary>
    /// The program's string table (Strings.resx).
    /// </summary>
    public static class A
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("PSTConverterWizard.Strings", typeof(A).Assembly);

        public static string GetTranslation(string key)
        {
            return resourceManager.GetString(key);
        }

        /// <summary>
        /// Stand-in for the accessor of the program's hidden strings: the table is not part of this
        /// source, so the number asked for comes back as text.
        /// </summary>
        public static class c558d8292d86b6fda60e00ce44f3eb495
        {
            public static string c2eedb568a0455d5468aea9a861f85119(int index)
            {
                return index.ToString();
            }
        }
    }
}
