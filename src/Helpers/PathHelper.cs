/*
 * Builds the path LocalApplicationData\Company\Product from the entry assembly's attributes, plus
 * a Logs path beneath it. Nothing here creates folders.
 */
#region Import Namespaces

using System;
using System.IO;
using System.Reflection;

#endregion

namespace BAL.Helpers
{
    public class PathHelper
    {
        public static string GetLogDirectoryPath()
        {
            return GetParticularDirectoryPathOfApplicationDirectory("Logs");
        }

        private static string GetParticularDirectoryPathOfApplicationDirectory(string directoryName)
        {
            string applicationFolder = GetApplicationDirectoryPath();

            // An empty result makes ExceptionHandler's existence check fail, so nothing gets
            // logged.
            if (!Directory.Exists(applicationFolder))
                return string.Empty;

            return Path.Combine(applicationFolder, directoryName);
        }

        public static string GetApplicationDirectoryPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                AssemblyHelper.GetAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company),
                                AssemblyHelper.GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product));
        }
    }
}
