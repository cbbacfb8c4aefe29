using System.IO;

namespace PSTConverterWizard
{
    public enum OPIMType { MBox }

    /// <summary>
    /// Companion files of the OPIM outputs.
    /// </summary>
    public static class RGE
    {
        /// <summary>
        /// Writes the companion file that tells which store type the folder's data file holds.
        /// </summary>
        public static void WriteOPIM(string path, OPIMType type)
        {
            File.WriteAllText(path, type.ToString());
        }
    }
}
