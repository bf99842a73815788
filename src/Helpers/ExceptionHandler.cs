/*
 * Writes an exception's details to a text file in the application's Logs folder. It silently does
 * nothing when that folder is missing or writing fails, so logging never throws to the caller. The
 * public overload passes an empty event name, so the Event header is never written through it.
 */
#region Import Namespaces

using System;
using System.IO;

#endregion

namespace BAL.Helpers
{
    public class ExceptionHandler
    {
        public static void LogException(Exception ex)
        {
            LogException(ex, string.Empty);
        }

        private static void LogException(Exception ex, string eventName)
        {
            try
            {
                if (ex == null)
                    return;

                string directoryPath = PathHelper.GetLogDirectoryPath();

                if (!Directory.Exists(directoryPath))
                    return;

                // Files are named by local time to the second, on a 12-hour clock with AM/PM.
                // Exceptions logged within the same second append to one file.
                string fileName = string.Format("{0}.{1}", DateTime.Now.ToString("dd-MMM-yyyy-hh-mm-ss-tt"), "txt");
                string filePath = Path.Combine(directoryPath, fileName);

                using (StreamWriter writer = new StreamWriter(filePath, true))
                {
                    if (!string.IsNullOrEmpty(eventName))
                    {
                        writer.WriteLine(string.Format("Event : {0}", eventName));
                        writer.WriteLine(writer.NewLine);
                    }

                    // Write inner exception details only if available.
                    // Else write complete exception detail.

                    writer.WriteLine(ex.InnerException == null ? ex.ToString() : ex.InnerException.ToString());
                    writer.Flush();
                    writer.Close();
                }
            }
            catch
            {
                // Nothing to do.
                // Possible unhandled exception.
            }
        }
    }
}
